using UnityEngine;

namespace Client.Game.HUD
{
    /*
    * Класс служит для размещения визуальных меток на иконках 
    * интерактивных объектов или предметов, для более удобной работы.
    */
    internal class ObjectTrackerForUI
    {
        private Canvas canvas;
        private Camera camera;
        private GameObject round;
        private Transform roundPrefab;

        private RectTransform uiObjTransform;
        private Transform target;

        public Vector2 Offset
        {
            get;
            set;
        }

        public ObjectTrackerForUI(Canvas canvas, Camera camera)
        {
            this.canvas = canvas;
            this.camera = camera;
            roundPrefab = Resources.Load<Transform>(UI.ResourcesInfo.roundPrefabPath);

        }

        /// <summary>
        /// Метод обновляет положения указателя в зависимости положения интересующего объекта на экране
        /// если он есть.
        /// </summary>
        public void Update()
        {
            // Nothing moves until both the pointer object and the target are set.
            if (uiObjTransform == null || target == null)
            {
                return;
            }
            SetTargetWorldPoint(target.position);
        }

        /// <summary>
        /// Метод размещает указатель над указанной позицией в мире.
        /// </summary>
        /// <param name = "point">Мировая позиция цели</param>
        public void SetTargetWorldPoint(Vector3 point)
        {
            // Dividing by the canvas scale factor turns screen pixels into canvas units. This
            // works only because the pointer's anchors are set to the bottom-left corner.
            Vector2 screenPos = Camera.main.WorldToScreenPoint(point) / canvas.scaleFactor;
            uiObjTransform.anchoredPosition = new Vector2(screenPos.x, screenPos.y) + Offset;

        }


        /// <summary>
        /// Метод задает UI-объект указателя, который следует за целью.
        /// </summary>
        /// <param name = "uiObjectTransform">UI-объект указателя</param>
        public void SetUITarget(RectTransform uiObjectTransform)
        {
            uiObjTransform = uiObjectTransform;
            uiObjectTransform.SetParent(canvas.transform, false);
            // Both anchors are set to the canvas corner, so anchoredPosition means screen
            // position.
            uiObjectTransform.anchorMin = uiObjectTransform.anchorMax = Vector2.zero;

        }

        public Transform Target
        {
            get { return target; }
            set
            {
                if (target == null)
                {
                    HideRound();
                }

                target = value;
            }
        }
        /// <summary>
        /// Does nothing when no target is set. Otherwise it creates the marker once and reuses it.
        /// </summary>
        public void ShowRound()
        {
            if (target == null)
            {
                return;
            }
            if (round == null)
            {
                round = UnityEngine.Object.Instantiate(roundPrefab).gameObject;
            }
            // The marker is switched off before it is moved to the new target and switched back on
            // afterwards.
            round.gameObject.SetActive(false);
            round.transform.SetParent(target);
            // The marker is raised slightly above the target's origin.
            round.transform.position = target.transform.position + new Vector3(0f, 0.05f, 0f);
            round.SetActive(true);
        }

        public void HideRound()
        {
            if (round == null)
            {
                return;
            }
            round.SetActive(false);
        }
    }
}
