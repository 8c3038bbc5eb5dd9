/*
 * Runs the customization footer: camera shot buttons, an environment background toggle and
 * previous and next unit buttons. Each ShotInfo pairs a camera key with a button. Requesting a
 * shot disables that shot's button, re-enables the rest, stores its index in cameraCache and
 * switches the camera. Entering the view and changing unit both reapply the cached shot, so the
 * camera choice carries over.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade
{
    public class CIViewBaseCustomizationFooter : CIView
    {
        /// <summary>
        /// Hides the base class's static ins so this type has its own instance.
        /// </summary>
        public static new CIViewBaseCustomizationFooter ins;

        public Transform holderRoster;
        public Transform holderUnit;
        public Transform holderSocket;

        public CIButton buttonEditLivery;
        public CIButton buttonEditEquipment;
        public CIButton buttonPrevUnit;
        public CIButton buttonNextUnit;
        public UISprite backgroundSprite;

        public CIButton buttonEdit;
        public CIButton backgroundToggle;

        public List<ShotInfo> shots;

        public List<CIButton> buttonsAll;

        /// <summary>
        /// Index of the last shot applied; it starts at 0, so the first entry uses the first shot.
        /// </summary>
        private int cameraCache;

        private static bool IsSafe() { return ins != null && Application.isPlaying; }

        protected override void Awake()
        {
            base.Awake();
            ins = this;
        }

        protected override void Start()
        {
            base.Start();
            backgroundToggle.callbackOnClick = new UICallback(OnBackgroundToggle);
            buttonPrevUnit.callbackOnClick = new UICallback(OnUnitChange, false);
            buttonNextUnit.callbackOnClick = new UICallback(OnUnitChange, true);

            for (int i = 0; i < shots.Count; i++)
            {
                ShotInfo shot = shots[i];
                // The shot itself is the callback argument, and the Action<object> wrapper selects
                // the object overload of OnShotRequest.
                shot.button.callbackOnClick = new UICallback(new Action<object>(OnShotRequest), shot);
            }
        }

        public override void TryEntry()
        {
            // The early return keeps a repeat entry from reapplying the shot.
            if (entered) return;
            base.TryEntry();
            OnShotRequest(cameraCache);
        }

        /// <summary>
        /// An out-of-range index is ignored, leaving the camera and the buttons as they are.
        /// </summary>
        public void OnShotRequest(int index)
        {
            if (!UtilityMath.IsValidIndex(index, shots))
            {
                return;
            }

            OnShotRequest(shots[index]);
        }

        /// <summary>
        /// Ignores an argument that is not a ShotInfo; a shot missing from the list still switches
        /// the camera but leaves cameraCache unchanged.
        /// </summary>
        private void OnShotRequest(object arg)
        {
            ShotInfo shot = arg as ShotInfo;

            if (shot == null)
            {
                return;
            }

            for (int i = 0; i < shots.Count; i++)
            {
                ShotInfo shotIter = shots[i];

                if (shotIter == shot)
                {
                    cameraCache = i;
                }
                else
                {
                    shotIter.button.available = true;
                }
            }

            shot.button.available = false;
            HQHelperCameras.ChangeCamera(shot.key);
        }

        private void OnBackgroundToggle()
        {
            HQHelperRoot.ins.ToggleEnvironmentMode();
        }

        public void UpdateButtonVisibility(bool liveryMode)
        {
            buttonEditLivery.gameObject.SetActive(!liveryMode);
            buttonEditEquipment.gameObject.SetActive(liveryMode);
        }

        public void UpdateUnitButtonVisibility(bool multipleUnitsEditable)
        {
            buttonPrevUnit.gameObject.SetActive(multipleUnitsEditable);
            buttonNextUnit.gameObject.SetActive(multipleUnitsEditable);

            // The background is 384 wide with the unit buttons and 256 without them.
            backgroundSprite.width = multipleUnitsEditable ? 384 : 256;
        }

        private void OnUnitChange(bool forward)
        {
            // The cached shot is reapplied after the units view moves to the next or previous
            // unit.
            CIViewBaseUnits.ins.GetNextUnit(CIViewBaseLoadout.selectedUnitName, forward);
            OnShotRequest(cameraCache);
        }

        /// <summary>
        /// Resets to the first shot and sets the environment mode to false; it does nothing before
        /// Awake.
        /// </summary>
        private static void OnTutorial()
        {
            if (ins == null) return;
            ins.OnShotRequest(0);
            HQHelperRoot.ins.SetEnvironmentMode(false);
        }

        [Serializable]
        public class ShotInfo
        {
            public string key;
            public CIButton button;
        }
    }
}
