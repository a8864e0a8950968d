/*
 * Builds the mission report overlay in code and supplies helpers that fill it. BuildUI creates a
 * screen-space canvas with a dim full-screen backdrop and an orange frame. The frame holds a
 * title, a stats block and three scrolling columns (crew, indoor, outdoor), plus a Continue button
 * that calls GMO_UIManager.Instance.OnContinueClicked; the canvas is left inactive.
 * CreatePlayerRow and CreateSimpleRow later add rows under the Transform and text fields that
 * BuildUI assigns, so BuildUI must run first. It needs HUDManager.Instance, because every text
 * reuses the weight counter's font.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameMecanicOverhaul
{
    /// <summary>
    /// A plain class rather than a component; GMO_UIManager creates it and calls BuildUI.
    /// </summary>
    public class GMO_UIElements
    {
        // === BASE COMPONENTS ===
        public GameObject CanvasObj = null; public GameObject BtnObj = null;
        public TextMeshProUGUI TitleText = null; public TextMeshProUGUI GeneralStatsText = null;
        /// <summary>
        /// Content transforms that rows are parented to. Their layout groups stack the rows and
        /// resize the content so it can scroll.
        /// </summary>
        public Transform PlayerListContent = null; public Transform IndoorContent = null; public Transform OutdoorContent = null;
        /// <summary>
        /// Kept so the Indoor and Outdoor headers can be changed after building; the Crew header is
        /// not kept.
        /// </summary>
        public TextMeshProUGUI IndoorTitle = null; public TextMeshProUGUI OutdoorTitle = null;

        /// <summary>
        /// The 0.5 alpha colours let the scene show through the backdrop and the frame.
        /// </summary>
        private Color _cBlack05 = new Color(0, 0, 0, 0.5f);
        private Color _cOrange05 = new Color(1f, 0.45f, 0.05f, 0.5f);
        private Color _cOrangeFull = new Color(1f, 0.45f, 0.05f, 1f);
        private Color _cRed = new Color(0.8f, 0.1f, 0.1f, 1f);

        public void BuildUI(Transform parent)
        {
            var font = HUDManager.Instance.weightCounter.font;
            CanvasObj = new GameObject("GMO_MissionReport");
            // sortingOrder 9999 draws this canvas above any overlay canvas with a lower order.
            Canvas c = CanvasObj.AddComponent<Canvas>(); c.renderMode = RenderMode.ScreenSpaceOverlay; c.sortingOrder = 9999;
            CanvasObj.AddComponent<GraphicRaycaster>();
            CanvasScaler cs = CanvasObj.AddComponent<CanvasScaler>();
            // Scales against 1920x1080 and weights width and height equally, so the pixel sizes
            // below are in that reference space.
            cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize; cs.referenceResolution = new Vector2(1920, 1080); cs.matchWidthOrHeight = 0.5f;

            // Global Background
            GameObject go = new GameObject("GlobalBackground"); go.transform.SetParent(CanvasObj.transform, false);
            // raycastTarget on the full-screen image catches clicks, so UI behind the report does
            // not receive them while it is open.
            Image goImg = go.AddComponent<Image>(); goImg.color = _cBlack05; goImg.raycastTarget = true; Stretch(goImg.rectTransform);

            // Central Frame
            GameObject frame = new GameObject("TerminalFrame"); frame.transform.SetParent(CanvasObj.transform, false);
            Image img = frame.AddComponent<Image>(); img.color = _cOrange05; img.raycastTarget = false;
            // The anchors cover the middle 80% of the screen in each direction, and zero offsets
            // make the frame exactly that area.
            RectTransform fRt = img.rectTransform; fRt.anchorMin = new Vector2(0.1f, 0.1f); fRt.anchorMax = new Vector2(0.9f, 0.9f); fRt.offsetMax = fRt.offsetMin = Vector2.zero;

            // Title and Stats
            TitleText = CreateTxt("Title", frame.transform, font, 50, new Vector2(0, -50)); TitleText.rectTransform.anchorMin = new Vector2(0, 1); TitleText.rectTransform.anchorMax = new Vector2(1, 1); TitleText.rectTransform.pivot = new Vector2(0.5f, 1); TitleText.text = "MISSION REPORT"; TitleText.color = Color.white; TitleText.alignment = TextAlignmentOptions.Center;
            // Anchored to the top-left corner and 250 reference pixels tall. It spans the left 60%
            // of the frame, starts 40 right and 120 down from the corner, and sits below the
            // title.
            GeneralStatsText = CreateTxt("Stats", frame.transform, font, 26, new Vector2(40, -120)); GeneralStatsText.rectTransform.anchorMin = new Vector2(0, 1); GeneralStatsText.rectTransform.anchorMax = new Vector2(0.6f, 1); GeneralStatsText.rectTransform.pivot = new Vector2(0, 1); GeneralStatsText.alignment = TextAlignmentOptions.TopLeft; GeneralStatsText.color = Color.white; GeneralStatsText.rectTransform.sizeDelta = new Vector2(0, 250);

            // Columns
            float startY = 0.12f, endY = 0.45f;
            CreateColumn(frame.transform, "Crew", new Vector2(0.05f, startY), new Vector2(0.33f, endY), "CREW STATUS", out PlayerListContent, out var _);
            CreateColumn(frame.transform, "Indoor", new Vector2(0.35f, startY), new Vector2(0.64f, endY), "INDOOR (0)", out IndoorContent, out IndoorTitle);
            CreateColumn(frame.transform, "Outdoor", new Vector2(0.66f, startY), new Vector2(0.95f, endY), "OUTDOOR (0)", out OutdoorContent, out OutdoorTitle);

            // Button
            BtnObj = new GameObject("ActionBtn"); BtnObj.transform.SetParent(CanvasObj.transform, false);
            // Equal anchors make a fixed 300 by 40 box centred at 15% of the screen height,
            // independent of the frame.
            RectTransform br = BtnObj.AddComponent<RectTransform>(); br.anchorMin = br.anchorMax = new Vector2(0.5f, 0.15f); br.sizeDelta = new Vector2(300, 40);
            Image bi = BtnObj.AddComponent<Image>(); bi.color = _cOrangeFull; bi.raycastTarget = true;
            // Reads Instance at click time, so GMO_UIManager must be initialised before any click.
            Button b = BtnObj.AddComponent<Button>(); b.onClick.AddListener(() => GMO_UIManager.Instance.OnContinueClicked());
            var bt = CreateTxt("Label", BtnObj.transform, font, 28, Vector2.zero); bt.text = "CONTINUE"; bt.color = Color.black; bt.alignment = TextAlignmentOptions.Center; Stretch(bt.rectTransform);

            // As the last sibling, the button draws over the backdrop and frame and is hit first
            // by raycasts.
            BtnObj.transform.SetAsLastSibling();
            // Starts hidden; GMO_UIManager shows it.
            CanvasObj.SetActive(false);
        }

        /// <summary>
        /// Builds a vertical scroll list in the lower part of its parent. It replaces
        /// PlayerListContent with its own content, so rows added afterwards go there instead of
        /// into the Crew column.
        /// </summary>
        private void CreatePlayerScrollView(Transform parent)
        {
            GameObject scroll = new GameObject("PlayerList_ScrollView");
            scroll.transform.SetParent(parent, false);
            RectTransform rt = scroll.AddComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.05f, 0.1f); // Position sous les stats
            rt.anchorMax = new Vector2(0.95f, 0.5f);
            rt.offsetMin = rt.offsetMax = Vector2.zero;

            Image bg = scroll.AddComponent<Image>();
            bg.color = new Color(0, 0, 0, 0.4f); // Fond semi-transparent pour la lisibilité

            ScrollRect sr = scroll.AddComponent<ScrollRect>();
            sr.horizontal = false;
            sr.vertical = true;

            // Viewport
            GameObject viewport = new GameObject("Viewport");
            viewport.transform.SetParent(scroll.transform, false);
            RectTransform vpRt = viewport.AddComponent<RectTransform>();
            Stretch(vpRt);
            // Mask needs a graphic to define the clip area. The white Image provides it, and
            // showMaskGraphic false keeps it invisible.
            viewport.AddComponent<Mask>().showMaskGraphic = false;
            viewport.AddComponent<Image>().color = Color.white;

            // Content
            GameObject content = new GameObject("Content");
            content.transform.SetParent(viewport.transform, false);
            RectTransform cRt = content.AddComponent<RectTransform>();
            // Top anchors and a top pivot make the content grow downward from the viewport's top
            // edge as rows are added.
            cRt.anchorMin = new Vector2(0, 1);
            cRt.anchorMax = new Vector2(1, 1);
            cRt.pivot = new Vector2(0.5f, 1);
            cRt.sizeDelta = new Vector2(0, 100);

            // Layout & Fitter
            VerticalLayoutGroup vlg = content.AddComponent<VerticalLayoutGroup>();
            vlg.childControlHeight = true;
            vlg.childControlWidth = true;
            vlg.spacing = 5;
            vlg.padding = new RectOffset(10, 10, 10, 10);
            // The fitter sets the content height to the preferred total of its rows, which gives
            // the ScrollRect something to scroll.
            content.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            sr.content = cRt;
            sr.viewport = vpRt;

            this.PlayerListContent = cRt;
        }

        /// <summary>
        /// Adds one crew line to PlayerListContent, with the name on the left and the status on the
        /// right in red when isDead and green otherwise. The LayoutElement gives the row a minimum
        /// height of 30 for the parent's layout group.
        /// </summary>
        public void CreatePlayerRow(string name, string status, bool isDead, TMP_FontAsset font)
        {
            GameObject row = new GameObject("PlayerRow");
            row.transform.SetParent(PlayerListContent, false);
            row.AddComponent<RectTransform>();

            // Mini layout pour la ligne elle-même
            LayoutElement le = row.AddComponent<LayoutElement>();
            le.minHeight = 30;
            le.flexibleWidth = 1;

            // Nom du joueur
            var nameTxt = CreateTxt("Name", row.transform, font, 20, Vector2.zero);
            nameTxt.text = name;
            nameTxt.alignment = TextAlignmentOptions.Left;
            nameTxt.rectTransform.anchorMin = new Vector2(0, 0);
            // The name covers 0–60% of the row width and the status covers 40–100%, so they
            // overlap in the middle band; their alignments keep the texts at opposite ends.
            nameTxt.rectTransform.anchorMax = new Vector2(0.6f, 1);
            nameTxt.rectTransform.offsetMin = new Vector2(5, 0);
            nameTxt.rectTransform.offsetMax = Vector2.zero;

            // Statut (Vivant/Mort)
            var statusTxt = CreateTxt("Status", row.transform, font, 18, Vector2.zero);
            statusTxt.text = status;
            statusTxt.color = isDead ? Color.red : Color.green;
            statusTxt.alignment = TextAlignmentOptions.Right;
            // Mode AutoSize pour s'adapter à la largeur
            statusTxt.enableAutoSizing = true;
            statusTxt.fontSizeMin = 10;
            statusTxt.fontSizeMax = 18;
            statusTxt.enableWordWrapping = false;

            statusTxt.rectTransform.anchorMin = new Vector2(0.4f, 0);
            statusTxt.rectTransform.anchorMax = new Vector2(1, 1);
            statusTxt.rectTransform.offsetMin = Vector2.zero;
            statusTxt.rectTransform.offsetMax = new Vector2(-5, 0);
        }

        /// <summary>
        /// Builds one scrolling column inside the frame. It makes a dark panel at the given anchor
        /// rectangle, a header, a clipping viewport, and a top-anchored content object whose
        /// transform is returned for rows.
        /// </summary>
        private void CreateColumn(Transform parent, string n, Vector2 min, Vector2 max, string title, out Transform content, out TextMeshProUGUI titleTxt)
        {
            // 1. Le Conteneur de Scroll
            GameObject go = new GameObject(n + "_Scroll");
            go.transform.SetParent(parent, false);
            RectTransform rt = go.AddComponent<RectTransform>();
            rt.anchorMin = min; rt.anchorMax = max; rt.offsetMax = rt.offsetMin = Vector2.zero;

            Image bg = go.AddComponent<Image>(); bg.color = new Color(0, 0, 0, 0.6f);

            // 2. Titre
            titleTxt = CreateTxt(n + "_Title", parent, HUDManager.Instance.weightCounter.font, 18, Vector2.zero);
            titleTxt.rectTransform.anchorMin = new Vector2(min.x, max.y + 0.005f);
            titleTxt.rectTransform.anchorMax = new Vector2(max.x, max.y + 0.05f);
            titleTxt.rectTransform.offsetMax = titleTxt.rectTransform.offsetMin = Vector2.zero;
            titleTxt.text = title.ToUpper(); titleTxt.color = _cOrangeFull; titleTxt.alignment = TextAlignmentOptions.Center; titleTxt.fontStyle = FontStyles.Bold;

            // 3. Viewport
            GameObject viewport = new GameObject("Viewport");
            viewport.transform.SetParent(go.transform, false);
            RectTransform vpRt = viewport.AddComponent<RectTransform>();
            Stretch(vpRt);
            // RectMask2D clips the rows to the viewport's rectangle without needing a graphic.
            viewport.AddComponent<RectMask2D>();

            // 4. Content
            GameObject contentGo = new GameObject("Content");
            contentGo.transform.SetParent(viewport.transform, false);
            RectTransform cRt = contentGo.AddComponent<RectTransform>();
            cRt.anchorMin = new Vector2(0, 1); cRt.anchorMax = new Vector2(1, 1);
            cRt.pivot = new Vector2(0.5f, 1);
            cRt.offsetMax = cRt.offsetMin = Vector2.zero;

            var vlg = contentGo.AddComponent<VerticalLayoutGroup>();
            vlg.childControlWidth = true;
            // Row width is forced to the column's width. Row height comes from each row's
            // LayoutElement and is not stretched to fill.
            vlg.childForceExpandWidth = true;
            vlg.childControlHeight = true;
            vlg.childForceExpandHeight = false;
            vlg.padding = new RectOffset(5, 5, 5, 5);
            vlg.spacing = 4;

            contentGo.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // Added once the content and viewport exist, so it can be wired to both.
            ScrollRect sr = go.AddComponent<ScrollRect>();
            sr.content = cRt;
            sr.viewport = vpRt;
            sr.horizontal = false;
            sr.vertical = true;

            content = contentGo.transform;
        }

        // --- METHODE POUR CREER UNE LIGNE SIMPLE ---
        public void CreateSimpleRow(Transform container, string text, Color color, TMP_FontAsset font)
        {
            GameObject row = new GameObject("EnemyRow");
            row.transform.SetParent(container, false);
            row.AddComponent<RectTransform>();

            // Texte
            var txt = CreateTxt("Text", row.transform, font, 16, Vector2.zero);
            txt.text = text;
            txt.color = color;
            txt.alignment = TextAlignmentOptions.MidlineLeft;
            txt.rectTransform.anchorMin = Vector2.zero;
            txt.rectTransform.anchorMax = Vector2.one;
            txt.rectTransform.offsetMin = new Vector2(5, 0);
            txt.rectTransform.offsetMax = new Vector2(-5, 0);

            // Layout pour le Content Fitter
            LayoutElement le = row.AddComponent<LayoutElement>();
            le.minHeight = 22;
            le.preferredWidth = 800;
        }

        /// <summary>
        /// Creates a text object with the given font and size. raycastTarget false keeps labels
        /// from blocking clicks meant for the button or the backdrop.
        /// </summary>
        private TextMeshProUGUI CreateTxt(string n, Transform p, TMP_FontAsset f, int s, Vector2 pos)
        {
            GameObject o = new GameObject(n); o.transform.SetParent(p, false);
            TextMeshProUGUI t = o.AddComponent<TextMeshProUGUI>(); t.font = f; t.fontSize = s; t.raycastTarget = false;
            t.rectTransform.anchoredPosition = pos;
            return t;
        }

        /// <summary>
        /// Makes the rectangle fill its parent exactly and resets its scale; a null argument is
        /// ignored.
        /// </summary>
        private void Stretch(RectTransform r) { if (r == null) return; r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one; r.offsetMin = r.offsetMax = Vector2.zero; r.localScale = Vector3.one; }
    }
}
