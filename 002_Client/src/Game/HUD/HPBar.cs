/*
 * Shows health as a row of pooled AnimatedProgressbar blocks, each worth healthPerBlock points,
 * with more than ten blocks merged into ten. A change of maximum rebuilds the blocks sized to the
 * bar width and gives each a share of maxAnimTime in proportion to its width. Rises fill
 * instantly. Drops set the target values and animate the active block after a delay; Update then
 * steps down one block each time the active block empties. Calls made before Start are ignored.
 */
using Client.Collections;
using Client.UI;
using Client.UI.AnimatedProgressbar;
using UnityEngine;

namespace Client.Game.HUD
{
    public class HPBar : MonoBehaviour
    {
        [Range(10, 500)]
        [SerializeField]
        private int healthPerBlock = 50;
        [SerializeField]
        private float delayBeforeFillStart = 1;
        [SerializeField]
        private float maxAnimTime = 3;
        [SerializeField]
        private AnimatedProgressbar blockPrefab;
        [SerializeField]
        private HorizontalLayout blocksLayout;

        private UnityObjectsStorage<AnimatedProgressbar> blocksStorage;
        private float pointsPerBlock;
        /// <summary>
        /// The initial -1 matches no valid maximum, so the first accepted call always builds the
        /// blocks.
        /// </summary>
        private int maxHealthPoints = -1;
        private bool initialized;
        /// <summary>
        /// Highest block whose drain is playing or queued.
        /// </summary>
        private int activeBlockIndex;
        /// <summary>
        /// Last health fraction applied.
        /// </summary>
        private float targetValue = 0;
        private Color fillColor;

        public void SetHealth(int health, int maxHealth)
        {
            // A zero maximum is ignored to avoid dividing by zero.
            if (maxHealth == 0) return;
            SetRelativeHealth((float)health / maxHealth, maxHealth);
        }

        public void SetRelativeHealth(float newVal, int maxHealthPoints)
        {
            if (!initialized || maxHealthPoints == 0) return;

            // A new maximum rebuilds the blocks and always redraws, even if the fraction is
            // unchanged.
            if (this.maxHealthPoints != maxHealthPoints) SetBlocks(maxHealthPoints, healthPerBlock);
            else if (newVal == targetValue) return;

            // The index is capped so that full health falls in the last block. With max 120 and 50
            // per block, pointsPerBlock is about 0.417. A fraction of 0.5 gives block 1 at 0.2 of
            // its span. A fraction of 0.9 gives block 2, whose span Clamp01 limits to about 0.167,
            // so the block shows 0.4.
            var newBlockIndex = Mathf.Min((int)(newVal / pointsPerBlock), blocksStorage.Count - 1);
            var newBlockStartValue = newBlockIndex * pointsPerBlock;
            var size = Mathf.Clamp01((newBlockIndex + 1) * pointsPerBlock) - newBlockStartValue;
            var blockNewValue = (newVal - newBlockStartValue) / size;

            // On a drop, the new block and all higher ones get their targets, but only the active
            // block is animated. UpdateBlocks then chains the rest downward.
            if (newVal < targetValue)
            {
                blocksStorage[newBlockIndex].Set(blockNewValue);
                for (var i = newBlockIndex + 1; i < blocksStorage.Count; i++)
                    blocksStorage[i].Set(0);
                blocksStorage[activeBlockIndex].delayBeforeFillStart = delayBeforeFillStart;
                blocksStorage[activeBlockIndex].ApplyWithAnim();
            }
            else
            {
                blocksStorage[newBlockIndex].SetAndPlayInstantly(blockNewValue);
                for (var i = 0; i < newBlockIndex; i++)
                    blocksStorage[i].SetAndPlayInstantly(1);
                activeBlockIndex = newBlockIndex;
            }

            targetValue = newVal;
        }

        /// <summary>
        /// The colour is stored even before Start so that blocks taken from the pool receive it in
        /// OnActiveObjectAdded.
        /// </summary>
        public void SetFillColor(Color32 color)
        {
            fillColor = color;
            if (!initialized) return;

            for (var i = 0; i < blocksStorage.Count; i++)
            {
                blocksStorage[i].SetFillColor(color);
            }
        }

        private void Awake()
        {
            // The pool is built in Awake, before any SetBlocks call can use it.
            SetBlocksStorage();
            fillColor = blockPrefab.GetFillColor();
        }

        private void Start()
        {
            initialized = true;
        }

        private void SetBlocksStorage()
        {
            if (blocksStorage != null) return;
            blocksStorage = new UnityObjectsStorage<AnimatedProgressbar>(blockPrefab);
            blocksStorage.OnActiveObjectAdded += obj =>
            {
                obj.SetFillColor(fillColor);
                obj.transform.SetParent(blocksLayout.transform, false);
                obj.gameObject.SetActive(true);
                obj.SetAndPlayInstantly(0);
            };
            // Pooled blocks move out of the layout to its parent so the layout does not arrange
            // them.
            blocksStorage.OnPlacedIntoPool += obj =>
            {
                obj.gameObject.SetActive(false);
                obj.transform.SetParent(blocksLayout.transform.parent, false);
            };

            // The loop ends only if each pass removes child 0 from the layout. Other children are
            // detached here, and pooled bars are reparented by the OnPlacedIntoPool handler above.
            while (blocksLayout.transform.childCount > 0)
            {
                var child = blocksLayout.transform.GetChild(0).GetComponent<AnimatedProgressbar>();
                if (child) blocksStorage.AddObjToPool(child);
                else
                {
                    var otherChild = blocksLayout.transform.GetChild(0);
                    otherChild.SetParent(null, false);
                    Destroy(otherChild.gameObject);
                }
            }
        }

        private void SetBlocks(int maxHealthPoints, int healthPerBlock)
        {
            Reset();
            this.maxHealthPoints = maxHealthPoints;

            var trueSize = Mathf.Max(1, ((RectTransform)transform).rect.width);

            var blockCountFull = maxHealthPoints / (float)healthPerBlock;
            // More than ten blocks are merged to at most ten by widening each block to a tenth of
            // the maximum, rounded up.
            if (blockCountFull > 10)
            {
                // For example, 1000 points at 50 per block gives 20 blocks, so this reruns with
                // (1000 + 9) / 10 = 100 points per block and 10 blocks.
                SetBlocks(maxHealthPoints, (maxHealthPoints + 9) / 10);
                return;
            }

            var blockCountFloor = (int)blockCountFull;
            var blockCountRound = Mathf.CeilToInt(blockCountFull);

            // Usable width excludes the gaps between blocks, and animation time is proportional to
            // width, so the whole bar drains in maxAnimTime. For a width of 300, spacing 5, max
            // 120 and 50 per block, size is 290, full blocks are about 120.8 wide for 1.25 s, and
            // the partial block is about 48.3 wide for 0.5 s.
            var size = trueSize - (blockCountRound - 1) * blocksLayout.Spacing;
            var oneHealthPoints = 1f / maxHealthPoints;
            var healthPointWidth = oneHealthPoints * size;
            var timePerWidthUnit = 1f / size * maxAnimTime;
            var blockWidthFull = healthPerBlock * healthPointWidth;
            var blockTimeFull = blockWidthFull * timePerWidthUnit;

            // The share of the whole bar that one full block represents.
            pointsPerBlock = 1f / blockCountFull;

            blocksStorage.SetActiveObjectsCount(blockCountRound);
            for (var i = 0; i < blockCountFloor; i++)
            {
                Initialize(i, blockWidthFull, blockTimeFull);
            }

            if (blockCountFloor != blockCountRound)
            {
                var blockWidthPartial = size - blockWidthFull * blockCountFloor;
                var blockTimePartial = maxAnimTime - blockTimeFull * blockCountFloor;
                Initialize(blockCountFloor, blockWidthPartial, blockTimePartial);
            }

            blocksLayout.Rebuild();

            void Initialize(int index, float width, float time)
            {
                ((RectTransform)blocksStorage[index].transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
                blocksStorage[index].maxAnimTime = time;
            }
        }

        private void Update()
        {
            UpdateBlocks();
        }

        /// <summary>
        /// Steps down at most one block per frame, with no delay after the first. Block 0 is never
        /// left.
        /// </summary>
        private void UpdateBlocks()
        {
            if (activeBlockIndex == 0) return;
            if (blocksStorage[activeBlockIndex].Value != 0) return;
            activeBlockIndex--;
            blocksStorage[activeBlockIndex].delayBeforeFillStart = 0;
            blocksStorage[activeBlockIndex].ApplyWithAnim();
        }

        private void Reset()
        {
            activeBlockIndex = 0;
            targetValue = 0;
            // Zeroed here and then overwritten by SetBlocks right after the reset.
            maxHealthPoints = 0;
            for (var i = 0; i < blocksStorage.Count; i++)
                blocksStorage[i].SetAndPlayInstantly(0f);
        }
    }
}
