/*
 * Shows a full-width warning banner with a title and body line on the game's main HUD canvas,
 * fades it in, pulses the title, then fades it out. DisplayWarning builds the banner once through
 * BuildWarningUI, fills both text fields, can play a sound on the HUD's UI audio source, and runs
 * WarningAnimationSequence as a coroutine hosted on the HUDManager instance. All state sits in
 * static fields, so every call reuses the same banner objects. The stored coroutine handle lets a
 * new warning restart the animation from the beginning.
 */
using BepInEx;
using GameMecanicOverhaul;
using HarmonyLib;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameMecanicOverhaul
{
    public static class EventHUDUtility
    {
        // --- UI PERSISTANTE ---
        private static GameObject _warningCanvasObj;
        private static TextMeshProUGUI _titleText;
        private static TextMeshProUGUI _bodyText;
        private static CanvasGroup _canvasGroup;
        private static Coroutine _warningRoutine;

        /// <summary>
        /// Does nothing until the HUD exists. Each call stops the running animation and starts it
        /// again, so only one drives the alpha values.
        /// </summary>
        public static void DisplayWarning(string title, string body, AudioClip sfx = null)
        {
            if (HUDManager.Instance == null) return;

            // Unity's overloaded equality also reports a destroyed object as null, so the banner
            // is rebuilt if the canvas it hung under has been torn down.
            if (_warningCanvasObj == null)
            {
                BuildWarningUI();
            }

            // These assignments rely on BuildWarningUI having found the canvas and created both
            // text components.
            _titleText.text = title;
            _bodyText.text = body;

            if (sfx != null && HUDManager.Instance.UIAudio != null)
            {
                HUDManager.Instance.UIAudio.PlayOneShot(sfx);
            }

            // The coroutine belongs to HUDManager.Instance, so it has to be stopped through that
            // same instance.
            if (_warningRoutine != null) HUDManager.Instance.StopCoroutine(_warningRoutine);
            _warningRoutine = HUDManager.Instance.StartCoroutine(WarningAnimationSequence());
        }

        private static void BuildWarningUI()
        {
            // The banner is a child of the game's existing screen canvas, so it renders with the
            // rest of the HUD; if the path is not found, nothing is created.
            GameObject screenCanvas = GameObject.Find("Systems/UI/Canvas");
            if (screenCanvas == null) return;

            _warningCanvasObj = new GameObject("GMO_WarningUI");
            _warningCanvasObj.transform.SetParent(screenCanvas.transform, false);
            var mainRect = _warningCanvasObj.AddComponent<RectTransform>();
            // Anchors from zero to one with zero offsets stretch the root over the whole parent
            // canvas.
            mainRect.anchorMin = Vector2.zero;
            mainRect.anchorMax = Vector2.one;
            mainRect.offsetMin = Vector2.zero;
            mainRect.offsetMax = Vector2.zero;

            _canvasGroup = _warningCanvasObj.AddComponent<CanvasGroup>();
            // Starting fully transparent keeps the banner hidden until the fade-in runs.
            _canvasGroup.alpha = 0f;

            GameObject centerBox = new GameObject("Background");
            centerBox.transform.SetParent(_warningCanvasObj.transform, false);
            var bg = centerBox.AddComponent<Image>();
            bg.color = new Color(0f, 0f, 0f, 0.1f);

            RectTransform bgRect = bg.rectTransform;
            // Anchoring to the vertical middle across the full width gives a horizontal strip; the
            // 100 height is then replaced by the ContentSizeFitter, which sizes the strip to the
            // layout's preferred height.
            bgRect.anchorMin = new Vector2(0f, 0.5f);
            bgRect.anchorMax = new Vector2(1f, 0.5f);
            bgRect.pivot = new Vector2(0.5f, 0.5f);
            bgRect.sizeDelta = new Vector2(0f, 100f);

            var vLayout = centerBox.AddComponent<VerticalLayoutGroup>();
            vLayout.childAlignment = TextAnchor.MiddleCenter;
            vLayout.childControlHeight = true;
            vLayout.childControlWidth = true;
            vLayout.childForceExpandHeight = false;
            vLayout.childForceExpandWidth = true;
            vLayout.padding = new RectOffset(20, 20, 20, 20);
            vLayout.spacing = 10f;

            var fitter = centerBox.AddComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // The font is taken from the first control tip line so the banner matches the game's
            // HUD text, which needs that array to have at least one entry.
            TMP_FontAsset font = HUDManager.Instance.controlTipLines[0].font;

            // Title
            GameObject titleObj = new GameObject("TitleText");
            titleObj.transform.SetParent(centerBox.transform, false);
            _titleText = titleObj.AddComponent<TextMeshProUGUI>();
            _titleText.font = font;
            _titleText.fontSize = 38f;
            _titleText.color = new Color(0.9f, 0f, 0f, 1f);
            _titleText.alignment = TextAlignmentOptions.Center;
            _titleText.characterSpacing = 8f;
            _titleText.fontStyle = FontStyles.Bold;
            _titleText.enableWordWrapping = true;

            // Body
            GameObject bodyObj = new GameObject("BodyText");
            bodyObj.transform.SetParent(centerBox.transform, false);
            _bodyText = bodyObj.AddComponent<TextMeshProUGUI>();
            _bodyText.font = font;
            _bodyText.fontSize = 18f;
            _bodyText.color = new Color(0.8f, 0.8f, 0.8f, 0.9f);
            _bodyText.alignment = TextAlignmentOptions.Center;
            _bodyText.characterSpacing = 2f;
            _bodyText.lineSpacing = 10f;
            _bodyText.enableWordWrapping = true;
        }

        /// <summary>
        /// Adds a thin translucent red image under the given parent, placed by the caller's anchors
        /// and size.
        /// </summary>
        private static void CreateSubtleLine(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 sizeOffset)
        {
            GameObject lineObj = new GameObject("Line");
            lineObj.transform.SetParent(parent, false);
            var img = lineObj.AddComponent<Image>();
            img.color = new Color(0.8f, 0.1f, 0.1f, 0.3f);
            RectTransform rt = img.rectTransform;
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.sizeDelta = sizeOffset;
        }

        /// <summary>
        /// Same as CreateSubtleLine but with a more opaque, pure red color.
        /// </summary>
        private static void CreateBorderLine(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 sizeOffset)
        {
            GameObject borderObj = new GameObject("BorderLine");
            borderObj.transform.SetParent(parent, false);
            Image borderImg = borderObj.AddComponent<Image>();
            borderImg.color = new Color(1f, 0f, 0f, 0.6f);
            RectTransform borderRect = borderImg.rectTransform;
            borderRect.anchorMin = anchorMin;
            borderRect.anchorMax = anchorMax;
            borderRect.sizeDelta = sizeOffset;
        }

        /// <summary>
        /// Runs three phases one after another: a 0.2 s fade-in of the whole group, 8 s of title
        /// pulsing, then a 0.5 s fade-out.
        /// </summary>
        private static IEnumerator WarningAnimationSequence()
        {
            float elapsed = 0f;
            float fadeInDur = 0.2f;
            while (elapsed < fadeInDur)
            {
                elapsed += Time.deltaTime;
                _canvasGroup.alpha = elapsed / fadeInDur;
                yield return null;
            }

            float alertTimer = 0f;
            while (alertTimer < 8f)
            {
                alertTimer += Time.deltaTime;
                // The pulse swings between 0.5 and 1.0 alpha, with a period of about 0.63 s (2π /
                // 10); it follows global time, so its phase does not start at the same point each
                // time.
                float pulse = 0.75f + (Mathf.Sin(Time.time * 10f) * 0.25f);
                _titleText.alpha = pulse;
                yield return null;
            }

            elapsed = 0f;
            float fadeOutDur = 0.5f;
            while (elapsed < fadeOutDur)
            {
                elapsed += Time.deltaTime;
                // Linear fade: 0.25 s into the fade-out the alpha is 1 - 0.25 / 0.5 = 0.5.
                _canvasGroup.alpha = 1f - (elapsed / fadeOutDur);
                yield return null;
            }
        }
    }
}
