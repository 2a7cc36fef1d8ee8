/*
 * Shows every level as a horizontal scrolling strip, but keeps only enough LevelCard instances to
 * cover the viewport plus one. Start measures the prefab and creates the cards. SetLevelsInfo,
 * which needs Start to have run first, sizes the content for all levels and fills the cards. While
 * scrolling, cards that leave one side are moved to the other side and given the next or previous
 * level, so the array stays ordered left to right by level. When dragging stops and the speed
 * falls low enough, the scroll eases toward the nearest card, and cards are scaled by how far they
 * are from the centre.
 */
using System;
using Client.Lobby;
using Client.Lobby.CharLevel;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.Level
{
    public class LevelsMap : MonoBehaviour
    {
        public event Action<int> OnGetRewardClick;

        [SerializeField] private ScrollRectExtention scrollRect;
        
        [SerializeField] int spacing;
        [SerializeField] int padding;
        
        [SerializeField] private LevelCard levelCardPrefab;
        
        [SerializeField] private float centralizationSpeed = 10f;
        [SerializeField] private float centralizationStart = 200f;

        private float prefabWidth;
        private float elementsStep;
        private float halfPrefabWidth;
        private float scrollRectValueX;
        private float posLimitLeft;
        private float posLimitRight;

        /// <summary>
        /// These mark that the first card holds level 1, or the last card holds the top level;
        /// recycling in that direction stops while the flag is set.
        /// </summary>
        private bool minElementLeft = true;
        private bool maxElementRight;
        /// <summary>
        /// Set by every scroll change and cleared once the centring has settled.
        /// </summary>
        private bool updateCentralization = true;

        private LevelsInfo levelsInfo;
        private ProfileLevelInfo profileLevelInfo;
        private VirtualGoodsInfo virtualGoodsInfo;

        private LevelCard[] levelCardObjects;

        public int CentralCardLevel { get; private set; }

        public void SetLevelsInfo(LevelsInfo levelsInfo, ProfileLevelInfo profileLevelInfo, VirtualGoodsInfo virtualGoodsInfo)
        {
            this.levelsInfo = levelsInfo;
            this.profileLevelInfo = profileLevelInfo;
            this.virtualGoodsInfo = virtualGoodsInfo;

            // Content width is padding on both sides plus every card and the gaps between them.
            // For example, padding 100, card width 200, spacing 20 and 10 levels give 200 + 2000 +
            // 180 = 2380.
            float rectWidth = padding * 2 + prefabWidth * levelsInfo.MaxLevel + spacing * (levelsInfo.MaxLevel - 1);
            scrollRect.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rectWidth);

            for (int i = 0; i < levelCardObjects.Length; ++i)
            {
                // Cards with no level yet take levels 1, 2, 3 and so on by array slot; cards that
                // already show a level keep it and are only refreshed.
                int levelNum = levelCardObjects[i].LevelNum > 0 ? levelCardObjects[i].LevelNum : i + 1;
                SetLevelCard(levelCardObjects[i], levelNum);
            }
        }

        public void SetCentralElement(int level)
        {
            // The level is clamped to 1..MaxLevel, converted to its card's centre, and then to the
            // scroll fraction that places that centre in the middle of the viewport.
            level = Mathf.Clamp(level, 1, levelsInfo.MaxLevel);

            float posX = GetPosByElementNum(level - 1);
            scrollRect.horizontalNormalizedPosition = PxPosToNormalized(posX);
            UpdateScale();
        }

        public void SetScrollEnabled(bool enabled)
        {
            scrollRect.enabled = enabled;
        }

        private void Start()
        {
            InitObjects();
            InitScrollRect();
        }

        private void InitObjects()
        {
            prefabWidth = levelCardPrefab.RectTransform.rect.width;
            halfPrefabWidth = prefabWidth * 0.5f;
            elementsStep = prefabWidth + spacing;
            // Padding is replaced so the first and last cards can reach the viewport centre. For
            // example, a 1000 px viewport and a 200 px card give 500 - 100 = 400.
            padding = (int)(scrollRect.viewport.rect.width * 0.5f - halfPrefabWidth);
            // With the content's left edge pinned to the viewport's centre anchor, the size of
            // anchoredPosition.x equals the content coordinate under the viewport centre, which is
            // what GetCenterPosition reads.
            scrollRect.content.pivot = new Vector2(0f, 0.5f);
            scrollRect.content.anchorMin = scrollRect.content.anchorMax = new Vector2(0.5f, 0.5f);

            // Viewport width, plus any extra width of the size rect over the card rect, is divided
            // by the step and rounded up, then one spare card is added for recycling. For example,
            // a 1000 px viewport, a 200 px card and spacing 20 give ceil(1000 / 220) = 5, then 6.
            int cardsOnScreen = (int)Mathf.Ceil((scrollRect.viewport.rect.size.x + levelCardPrefab.Width - prefabWidth) / (prefabWidth + spacing));
            cardsOnScreen += 1;

            InstantiateCards(cardsOnScreen);
            
            Vector3[] corners = new Vector3[4];
            // The limits are in world space so they can be compared with card transform positions;
            // corners 0 and 3 are the bottom-left and bottom-right corners.
            scrollRect.viewport.GetWorldCorners(corners);
            posLimitLeft = corners[0].x;
            posLimitRight = corners[3].x;

            levelCardObjects[0].RectTransform.GetWorldCorners(corners);
            float prefabScreenHalfWidth = (corners[3].x - corners[0].x) * 0.5f;
            // Moving the limit out by half a card means a card counts as visible until it is
            // entirely past the edge.
            posLimitLeft -= prefabScreenHalfWidth;
            // The right limit is widened by half a card width because card pivots sit at their
            // centre.
            posLimitRight += prefabScreenHalfWidth;
        }

        private void InitScrollRect()
        {
            scrollRect.onValueChanged.AddListener((vector) =>
            {
            // A falling scroll value moves toward lower levels. While the rightmost card is past
            // the right limit, it is moved in front of the first card and given the previous
            // level.
            if (vector.x < scrollRectValueX && !minElementLeft)
            {
                while (!minElementLeft && !CheckIsVisibleRight(levelCardObjects[levelCardObjects.Length - 1].transform))
                {
                    LevelCard toRight = levelCardObjects[levelCardObjects.Length - 1];
                        for (int i = levelCardObjects.Length - 2; i > -1; --i)
                        {
                            levelCardObjects[i + 1] = levelCardObjects[i];
                        }
                        // elemNum is the level the moved card takes, and elemNum - 1 is its
                        // zero-based slot, one step left of the old first card.
                        int elemNum = levelCardObjects[0].LevelNum - 1;
                        float posX = GetPosByElementNum(elemNum - 1);
                        levelCardObjects[0] = toRight;
                        toRight.RectTransform.anchoredPosition = new Vector2(posX, toRight.RectTransform.anchoredPosition.y);
                        if (elemNum > 0) { SetLevelCard(toRight, elemNum); }
                        minElementLeft = elemNum == 1;
                        maxElementRight = false;
                }
            }
            else if (vector.x > scrollRectValueX && !maxElementRight)
            {
                // A rising scroll value is the mirror case: while the leftmost card is past the
                // left limit, it is moved after the last card and given the next level.
                while (!maxElementRight && !CheckIsVisibleLeft(levelCardObjects[0].transform))
                {
                    LevelCard toLeft = levelCardObjects[0];
                    
                    for (int i = 1; i < levelCardObjects.Length; ++i)
                    {
                        levelCardObjects[i - 1] = levelCardObjects[i];
                    }                        
                    int elemNum = levelCardObjects[levelCardObjects.Length - 1].LevelNum + 1;
                    float posX = GetPosByElementNum(elemNum - 1);
                    levelCardObjects[levelCardObjects.Length - 1] = toLeft;
                    toLeft.RectTransform.anchoredPosition = new Vector2(posX, toLeft.RectTransform.anchoredPosition.y);
                    if (elemNum <= levelsInfo.MaxLevel) { SetLevelCard(toLeft, elemNum); }
                    maxElementRight = elemNum == levelsInfo.MaxLevel;
                    minElementLeft = false;
                }
            }

            // Stores the value for the next direction check and restarts centring.
            scrollRectValueX = vector.x;
            updateCentralization = true;
            UpdateScale();
        });
        }

        private void UpdateScale()
        {
            float centerPosition = GetCenterPosition();
            float cardLevelByPos = GetCardLevelByPos(centerPosition);
            for (int i = 0; i < levelCardObjects.Length; ++i)
            {
                float scale = 0f;
                // Only cards within two levels of the centre get a scale. The scale falls from 1
                // at the centre to 0 one step away; for example, with a 220 px step, a card 110 px
                // off centre gets 0.5.
                if (Mathf.Abs(levelCardObjects[i].LevelNum - cardLevelByPos) < 2)
                {
                    scale = Mathf.Clamp01(1f - Mathf.Abs(centerPosition - levelCardObjects[i].RectTransform.anchoredPosition.x) / elementsStep);
                }
                levelCardObjects[i].SetScale(scale);
            }
        }

        private void Update()
        {
            UpdateCentralization();

            if (Input.GetKeyDown(KeyCode.Q))
            {
                SetCentralElement(1);
            }
        }

        private void UpdateCentralization()
        {
            // Runs after a scroll change, and only while the user is not dragging and the speed is
            // below centralizationStart.
            if (updateCentralization && !scrollRect.Dragging && Mathf.Abs(scrollRect.velocity.x) < centralizationStart)
            {
                float pos = GetCenterPosition();
                float lerpStart = scrollRect.horizontalNormalizedPosition;
                // Rounds the fractional level under the centre to find the nearest card, then
                // converts it to a zero-based slot.
                int currentCenterCardNum = Mathf.RoundToInt(GetCardLevelByPos(pos)) - 1;
                float cardPos = GetPosByElementNum(currentCenterCardNum);
                float lerpEnd = (cardPos - scrollRect.viewport.rect.width * 0.5f) / (scrollRect.content.rect.width - scrollRect.viewport.rect.width);
                // Lerping by deltaTime × speed every frame eases the scroll toward the target;
                // centring stops once the gap is under 1 px.
                scrollRect.horizontalNormalizedPosition = Mathf.Lerp(lerpStart, lerpEnd, Time.deltaTime * centralizationSpeed);
                if (Mathf.Abs(pos - cardPos) < 1f)
                {
                    updateCentralization = false;
                }
                // Holds the zero-based slot, so a centred level 3 stores 2.
                CentralCardLevel = currentCenterCardNum;
            }
        }

        private void InstantiateCards(int count)
        {
            levelCardObjects = new LevelCard[count];
            for (int i = 0; i < count; ++i)
            {
                var instance = Instantiate(levelCardPrefab, scrollRect.content, false);
                levelCardObjects[i] = instance;
                var instRT = levelCardObjects[i].RectTransform;
                instRT.anchorMin = new Vector2(0f, 0.5f);
                instRT.anchorMax = new Vector2(0f, 0.5f);
                // The pivot is at the card centre, matching the centre position from
                // GetPosByElementNum.
                instRT.pivot = new Vector2(0.5f, 0.5f);
                float posX = GetPosByElementNum(i);
                instRT.anchoredPosition = new Vector2(posX, instRT.anchoredPosition.y);

                // The handler reads instance.LevelNum when the click happens, so a recycled card
                // reports the level it currently shows.
                levelCardObjects[i].OnButtonClick += () =>
                {
                    if (OnGetRewardClick != null)
                    {
                        OnGetRewardClick(instance.LevelNum);
                    }
                };
            }
        }

        private float GetCardLevelByPos(float pos)
        {
            // Inverse of GetPosByElementNum, giving a fractional level that starts at 1. For
            // example, padding 400, half width 100, step 220 and pos 720 give (720 - 500) / 220 +
            // 1 = 2.
            return (pos - padding - halfPrefabWidth) / elementsStep + 1f;
        }

        private float GetPosByElementNum(int elementNum)
        {
            // Centre x of a zero-based slot; with the same numbers, slot 1 gives 400 + 220 + 100 =
            // 720.
            return padding + elementNum * (spacing + prefabWidth) + halfPrefabWidth;
        }

        private bool CheckIsVisibleLeft(Transform transform)
        {
            return transform.position.x > posLimitLeft;
        }
        
        private bool CheckIsVisibleRight(Transform transform)
        {
            return transform.position.x < posLimitRight;
        }

        private float GetCenterPosition()
        {
            return Mathf.Abs(scrollRect.content.anchoredPosition.x);
        }
        
        private float PxPosToNormalized(float pxPos)
        {
            // Dividing by the scrollable width maps a centre position to a scroll fraction. For
            // example, content 2380, viewport 1000 and pos 720 give (720 - 500) / 1380 ≈ 0.16.
            return (pxPos - scrollRect.viewport.rect.width * 0.5f) / (scrollRect.content.rect.width - scrollRect.viewport.rect.width);
        }

        private void SetLevelCard(LevelCard card, int levelNum)
        {
            card.Set(levelsInfo, profileLevelInfo, virtualGoodsInfo, levelNum);
        }
    }
}
