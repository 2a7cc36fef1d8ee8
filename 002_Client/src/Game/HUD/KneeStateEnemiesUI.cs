/*
 * Puts a clickable finishing button over every other visible avatar in the Knee state, together
 * with a ground circle sized to the finishing range. Update runs three passes in order.
 * UpdateAvatars gives a button to each avatar that newly qualifies. UpdateButtons refreshes
 * tracking and range and marks entries to drop. AvatarsFree removes the marked entries and returns
 * their buttons to a pool. Removal waits for the last pass because activeButtons cannot be changed
 * while it is being enumerated. Clicking a button stores its target avatar in the local avatar's
 * CanFinishEnemy.
 */
using System.Collections.Generic;
using Client.MonoBehaviours;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    class KneeStateEnemiesUI
    {
        Canvas canvas;
        AvatarController localAvatar;

        /// <summary>
        /// Maps each tracked avatar to its button; the unique keys give each avatar at most one
        /// button. buttonsPool holds hidden buttons for reuse, and avatarsToFree collects the keys
        /// marked for removal during UpdateButtons.
        /// </summary>
        Dictionary<AvatarController, FinishingButton> activeButtons = new Dictionary<AvatarController, FinishingButton>();
        Stack<FinishingButton> buttonsPool = new Stack<FinishingButton>();
        Stack<AvatarController> avatarsToFree = new Stack<AvatarController>();

        public KneeStateEnemiesUI(Canvas canvas)
        {
            this.canvas = canvas;
        }

        public void Update(AvatarController localAvatar, IEnumerable<AvatarController> avatars)
        {
            // Kept in a field so the click handler built in GetButton uses the local avatar
            // current at click time, not the one present when the button was created.
            this.localAvatar = localAvatar;
            UpdateAvatars(avatars);
            UpdateButtons();
            AvatarsFree();
        }

        void UpdateAvatars(IEnumerable<AvatarController> avatars)
        {
            foreach(var avatar in avatars)
            {
                if(avatar == null || avatar.character == null)
                {
                    continue;
                }

                // An avatar qualifies only if it is kneeling, visible to cameras, not the local
                // player and not already tracked. The ContainsKey check stops Add from throwing on
                // a duplicate key.
                if (avatar.CurrentState == AvatarController.State.Knee &&
                    avatar.character.IsVisibleForCameras &&
                    !avatar.isLocalAvatar &&
                    !activeButtons.ContainsKey(avatar)
                )
                {
                    FinishingButton button = GetButton();
                    button.SetTarget(avatar);
                    activeButtons.Add(avatar, button);
                    button.SetActive(true);
                }
            }
        }

        void UpdateButtons()
        {
            foreach(var pair in activeButtons)
            {
                AvatarController avatar = pair.Key;
                FinishingButton button = pair.Value;

                // The entry is dropped when the avatar or its character is gone, has left the view
                // or has stopped kneeling. Every entry is also dropped while the local avatar is
                // missing or not in the Foot state.
                if(avatar == null || avatar.character == null || !avatar.character.IsVisibleForCameras ||
                    avatar.CurrentState != AvatarController.State.Knee ||
                    localAvatar == null || localAvatar.CurrentState != AvatarController.State.Foot
                )
                {
                    avatarsToFree.Push(avatar);
                    continue;
                }

                button.Update();
                // Squared distances avoid a square root. With maxFinishingDistance 3 the threshold
                // is 9, so an avatar 2.9 away (8.41) enables the button and one 3.1 away (9.61)
                // does not.
                var maxDistance = Settings.Instance.kneeStateSettings.maxFinishingDistance;
                var sqrDist = (localAvatar == null) ? (float.MaxValue) 
                    : Vector3.SqrMagnitude(avatar.character.transform.position - localAvatar.character.transform.position);
                button.Interactable = sqrDist < maxDistance * maxDistance;
            }
        }

        void AvatarsFree()
        {
            // Dictionary keys are unique, so each avatar is pushed at most once per pass and the
            // indexer lookup finds its button.
            while(avatarsToFree.Count > 0)
            {
                var avatar = avatarsToFree.Pop();
                var button = activeButtons[avatar];

                activeButtons.Remove(avatar);

                // The button is hidden and pooled rather than destroyed; GetButton hands it out
                // again and SetTarget retargets it.
                button.SetActive(false);
                buttonsPool.Push(button);
            }
        }

        FinishingButton GetButton()
        {
            // A new button is created only when the pool is empty. Its click handler is attached
            // once and stays with it through pooling.
            if(buttonsPool.Count == 0)
            {
                // The handler reads the localAvatar field when clicked and does nothing if there
                // is none.
                return new FinishingButton(canvas) 
                { onClicked = victimAvatar => 
                    {
                        if(localAvatar != null)
                        {
                            localAvatar.CanFinishEnemy = victimAvatar;
                        }
                    }
                };
            }
            return buttonsPool.Pop();
        }

        /// <summary>
        /// Wraps one instantiated button prefab, a tracker that keeps it over its target's
        /// character on screen, and a world-space Circle. All buttons share one FinishingButtons
        /// child canvas.
        /// </summary>
        class FinishingButton
        {
            ObjectTrackerForUI tracker;
            Button button;

            AvatarController target;
            GameObject active, notActive;
            Circle circle;

            public System.Action<AvatarController> onClicked;

            Canvas buttonsCanvas;

            public FinishingButton(Canvas canvas)
            {
                var buttonPrefab = Resources.Load<Button>("Prefabs/UI/HUD/FinishingButton");

                // The first button creates a child canvas with its own raycaster that stretches
                // over the HUD canvas. Later buttons find that canvas by name and reuse it.
                var buttons = canvas.transform.Find("FinishingButtons");
                if(!buttons)
                {
                    buttons = new GameObject("FinishingButtons", typeof(Canvas), typeof(GraphicRaycaster)).transform;
                    buttons.SetParent(canvas.transform, false);
                    var rect = buttons.transform as RectTransform;
                    // Being the first sibling, together with sortingOrder -1 below, places the
                    // finishing buttons beneath the rest of the HUD.
                    buttons.SetAsFirstSibling();
                    rect.anchorMin = Vector2.zero;
                    rect.anchorMax = Vector2.one;
                    rect.sizeDelta = Vector2.zero;
                }

                buttonsCanvas = buttons.GetComponent<Canvas>();
                buttonsCanvas.overrideSorting = true;
                buttonsCanvas.sortingOrder = -1;

                button = Object.Instantiate(buttonPrefab, buttons, false);
                button.onClick.AddListener(OnButtonClick);

                tracker = new ObjectTrackerForUI(buttonsCanvas, canvas.worldCamera);
                tracker.SetUITarget(button.transform as RectTransform);
                tracker.Offset = new Vector2(0.0f, 20.0f);

                active = button.transform.Find("Active").gameObject;
                notActive = button.transform.Find("NotActive").gameObject;
                circle = new Circle();
            }

            public bool Interactable
            { 
                get => button.interactable;
                set
                {
                    // Returns early when the child objects already show the requested state.
                    // UpdateButtons assigns this every frame, so without the check the colour fade
                    // would restart every frame.
                    if(active.activeSelf == value && notActive.activeSelf != value)
                    {
                        return;
                    }

                    button.interactable = value;
                    active.SetActive(value);
                    notActive.SetActive(!value);

                    circle.AnimEnabled = value;
                    // The circle turns red while the target is in range and white otherwise,
                    // fading toward the colour in Circle.Update. AnimEnabled toggles the inner
                    // animated ring.
                    var circleColor = value ? Color.red : Color.white;
                    circle.SetColor(circleColor);
                }
            }

            public void SetTarget(AvatarController avatar)
            {
                target = avatar;
                // Needs avatar.character to be non-null, which UpdateAvatars checks before
                // calling.
                tracker.Target = avatar.character.transform;
            }

            public void Update()
            {
                tracker.Update();
                if(target != null)
                {
                    // Keeps the circle 0.25 units above the target character's position each
                    // frame.
                    circle.SetPosition(target.character.transform.position + Vector3.up * 0.25f);
                    circle.Update();
                }
            }

            public void SetActive(bool value)
            {
                // Clearing the tracker target on hide leaves a pooled button tracking nothing.
                if(!value)
                {
                    tracker.Target = null;
                }

                button.gameObject.SetActive(value);
                circle.SetActive(value);
            }

            void OnButtonClick()
            {
                onClicked?.Invoke(target);
            }

            /// <summary>
            /// Two sprites: a main ring and a child animated ring. They are instantiated with no
            /// parent, so they live in world space rather than under the UI canvas.
            /// </summary>
            class Circle
            {
                SpriteRenderer circleMain;
                SpriteRenderer circleAnim;
                Color targetColor;
                bool updateColor;

                public Circle()
                {
                    circleMain = Resources.Load<SpriteRenderer>("Prefabs/FinishingCircle");
                    circleMain = Object.Instantiate(circleMain, null, false);
                    circleAnim = circleMain.transform.GetChild(0).GetComponent<SpriteRenderer>();
                    // The diameter is twice the finishing distance, so the ring's edge marks the
                    // range: a distance of 3 gives a 6 by 6 size.
                    float size = Settings.Instance.kneeStateSettings.maxFinishingDistance * 2.0f;
                    SetSize(size);
                }

                public bool AnimEnabled
                {
                    get => circleAnim.gameObject.activeSelf;
                    set => circleAnim.gameObject.SetActive(value);
                }

                public void SetActive(bool active)
                {
                    // Resets the animated ring's scale to 1 on every show or hide.
                    circleAnim.transform.localScale = Vector3.one;
                    circleMain.gameObject.SetActive(active);
                }

                public void SetColor(Color color)
                {
                    targetColor = color;
                    updateColor = true;
                }

                public void SetPosition(Vector3 position)
                {
                    circleMain.transform.position = position;
                }

                public void SetSize(float size)
                {
                    circleMain.size = circleAnim.size = new Vector2(size, size);
                }

                public void Destroy()
                {
                    Object.Destroy(circleMain.gameObject);
                }

                public void Update()
                {
                    UpdateColor();
                }

                void UpdateColor()
                {
                    if(!updateColor)
                    {
                        return;
                    }

                    // Lerping by 10 × deltaTime approaches the target gradually; at 60 fps each
                    // frame closes about a sixth of the remaining gap. The child ring takes the
                    // main ring's RGB but keeps its own alpha. Updating stops once the colours
                    // compare equal under Unity's approximate Color equality.
                    circleMain.color = Color.Lerp(circleMain.color, targetColor, Time.deltaTime * 10.0f);
                    circleAnim.color = new Color(circleMain.color.r, circleMain.color.g, circleMain.color.b, circleAnim.color.a);
                    updateColor = circleMain.color != targetColor;
                }
            }
        }
    }
}
