/*
 * Picks the icon sprite for a point count from a serialized list of point thresholds and shows it.
 * The order setting chooses one of two calculators, which sort the thresholds once when created
 * and then return the first match in sorted order, or null with a warning.
 */
using System;
using UnityEngine;

namespace Client.MainMenu.UI.MatchResultView
{
    public class StarsObject : MonoBehaviour
    {
        public enum ConfigOrder { Ascending, Descending }

        [Serializable]
        public struct Config
        {
            public int points;
            public Sprite sprite;
        }

        [SerializeField]
        private Config[] config;
        [SerializeField]
        private Client.UI.SpriteIcon icon;

        [SerializeField]
        private ConfigOrder configOrder;

        private ConfigCalculator calculator;

        public ConfigOrder Order
        {
            get
            {
                return configOrder;
            }
            set
            {
                configOrder = value;
                // Setting the order rebuilds the calculator, which re-sorts the thresholds.
                if (value == ConfigOrder.Ascending)
                    calculator = new AscendingConfigCalculator(config);
                else
                    calculator = new DescendingConfigCalculator(config);
            }
        }

        public void Set(int points)
        {
            // Creates the calculator from the serialized order on first use.
            if (calculator == null)
                Order = configOrder;

            Sprite sprite = calculator.GetSprite(points);
            icon.SetSprite(sprite);
        }

        abstract class ConfigCalculator
        {
            public ConfigCalculator(Config[] config)
            {
                if (config == null)
                    config = new Config[0];
                if (config.Length == 0)
                    Debug.LogWarning("Config isn't set");
                // The same array reference is kept, so the sort in each subclass reorders the
                // serialized config array itself.
                this.configs = config;
            }

            protected Config[] configs;

            public abstract Sprite GetSprite(int points);
        }

        sealed class AscendingConfigCalculator : ConfigCalculator
        {
            public AscendingConfigCalculator(Config[] config) : base(config)
            {
                // Sorts thresholds from high to low so the first one met wins: with thresholds 0,
                // 10 and 20, 15 points get the sprite for 10.
                Array.Sort(configs, (i1, i2) => i2.points.CompareTo(i1.points));
            }

            public override Sprite GetSprite(int points)
            {
                for (int i = 0; i < configs.Length; i++)
                {
                    var cfg = configs[i];
                    if (points >= cfg.points)
                        return cfg.sprite;
                }
                Debug.LogWarning("Config doesn't found");
                return null;
            }
        }

        sealed class DescendingConfigCalculator : ConfigCalculator
        {
            public DescendingConfigCalculator(Config[] config) : base(config)
            {
                // Sorts thresholds from low to high so the first one not below the points wins:
                // with 0, 10 and 20, 15 points get the sprite for 20, and points above 20 match
                // nothing.
                Array.Sort(configs, (i1, i2) => i1.points.CompareTo(i2.points));
            }

            public override Sprite GetSprite(int points)
            {
                for (int i = 0; i < configs.Length; i++)
                {
                    var cfg = configs[i];
                    if (points <= cfg.points)
                        return cfg.sprite;
                }
                Debug.LogWarning("Config doesn't found");
                return null;
            }
        }
    }
}
