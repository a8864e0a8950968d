/*
 * Shows the mission report and hands input back and forth between it and the player. Initialize
 * must run first, because it sets the static Instance and builds the UI elements. ShowResults
 * hides the HUD and chat, frees the cursor, freezes the local player and starts the terminal
 * animation. OnContinueClicked undoes those steps once the animation reports completion, and
 * Update keeps the cursor unlocked while the report is visible.
 */
using GameNetcodeStuff;
using LethalCompanyProtocols;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameMecanicOverhaul
{
    public class GMO_UIManager : MonoBehaviour
    {
        public static GMO_UIManager Instance;
        public GMO_UIElements Elements = null;
        private bool _isAnimating = false;

        public void Initialize()
        {
            Instance = this;
            Elements = new GMO_UIElements();
            Elements.BuildUI(transform);
        }

        public void ShowResults(EndOfGameStats stats)
        {
            // Stops any earlier sequence before the new one starts writing to the same elements.
            StopAllCoroutines();
            Elements.CanvasObj.SetActive(true);
            Elements.BtnObj.SetActive(false); // Hidden at start

            HUDManager.Instance.HideHUD(true);
            HUDManager.Instance.chatTextField.gameObject.SetActive(false);
            Plugin.IsCustomMenuOpen = true;

            SetPlayerInputs(false);
            // The callback sets _isAnimating to the opposite of its done flag, which blocks
            // Continue until the sequence reports that it is finished.
            StartCoroutine(GMO_Animations.TerminalSequence(Elements, stats, (done) => _isAnimating = !done));
        }

        public void OnContinueClicked()
        {
            if (_isAnimating) return;
            Elements.CanvasObj.SetActive(false);
            SetPlayerInputs(true);
            Plugin.IsCustomMenuOpen = false;
            HUDManager.Instance.HideHUD(false);
            HUDManager.Instance.chatTextField.gameObject.SetActive(true);
        }

        public void SetPlayerInputs(bool enabled)
        {
            // false shows and unlocks the cursor and stops look and movement input; true hides and
            // locks the cursor again.
            Cursor.visible = !enabled;
            Cursor.lockState = enabled ? CursorLockMode.Locked : CursorLockMode.None;
            PlayerControllerB ply = GameNetworkManager.Instance.localPlayerController;
            if (ply != null)
            {
                ply.disableLookInput = !enabled;
                ply.disableMoveInput = !enabled;
                ply.isFreeCamera = !enabled;
            }
        }

        // Safety net in case the game tries to close the cursor
        private void Update()
        {
            if (Elements != null && Elements.CanvasObj != null && Elements.CanvasObj.activeSelf)
            {
                if (Cursor.lockState != CursorLockMode.None)
                {
                    Cursor.visible = true;
                    Cursor.lockState = CursorLockMode.None;
                }
            }
        }
    }
}
