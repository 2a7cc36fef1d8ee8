/*
 * Checks game rules outside the HUD: attribute sums over items, stacks and smart modifiers; the
 * item table built from the shipped settings, and the lookups ItemManager makes into it; equipment
 * slot choice and the hash that rebuilds it; seeded random numbers that clients of one match must
 * share; recoil and joystick input over frames; and bot names from seeds. Tests that need items
 * load the Settings.json found above the test binary, through an environment variable set only for
 * the reload. Frame-driven tests reset EngineLoop first, so elapsed time starts from zero.
 */
using System;
using System.IO;
using Client.Game;
using Client.Game.Attributes;
using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Client.Tests
{
    public class GameRulesTests
    {
        /// <summary>
        /// Climbs from the test binary's directory one parent at a time until a directory holds
        /// 002_Client/data/Settings.json, then returns that file's path. If no ancestor holds it,
        /// dir becomes null and the final Combine dereferences null, so every test that needs the
        /// shipped settings fails here.
        /// </summary>
        private static string ShippedSettingsFile()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "002_Client", "data", "Settings.json")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "002_Client", "data", "Settings.json");
        }

        private static Settings LoadShippedSettings()
        {
            // Settings reads its file path from this environment variable, so the variable is set
            // just for the Reload call.
            Environment.SetEnvironmentVariable(Settings.FileVariable, ShippedSettingsFile());
            try
            {
                Settings.Reload();
                return Settings.Instance;
            }
            finally
            {
                // The finally clears the variable even when Reload throws, so no later test picks
                // up the path; the instance Reload left in place is still what gets returned.
                Environment.SetEnvironmentVariable(Settings.FileVariable, null);
            }
        }

        /// <summary>
        /// Shorthand for one entry of an item's base, relative or absolute arrays.
        /// </summary>
        private static AttributeValue Value(AttributeType type, float value)
        {
            return new AttributeValue { attributeType = type, value = value };
        }

        [Fact]
        public void AttributesAddAnItemsBaseRelativeAndAbsoluteValuesAndSmartModifiersOnTop()
        {
            // Traced: base 100; the relative 10 is a percentage of the base, adding 10; the
            // absolute adds 5. That gives 115 before smart modifiers and 122 with the smart value
            // of 7.
            var container = new AttributesContainer();
            var character = new ItemData { baseAttributeValues = new[] { Value(AttributeType.MaxHealth, 100f) } };
            var armour = new ItemData
            {
                relativeModifiers = new[] { Value(AttributeType.MaxHealth, 10f) },
                absoluteModifiers = new[] { Value(AttributeType.MaxHealth, 5f) }
            };
            var smart = new SmartModifier { value = 7f };

            container.AddModifiers(character);
            container.AddModifiers(armour);
            container.AddSmartModifier(AttributeType.MaxHealth, smart);

            // 100 + 10% of 100 + 5, then the smart value on top of the cached result.
            Assert.Equal(115f, container.GetCalculatedValueWithoutSmartModifier(AttributeType.MaxHealth), 3);
            Assert.Equal(122f, container.GetCalculatedValue(AttributeType.MaxHealth), 3);

            // The container keeps the SmartModifier object itself, so changing its value changes
            // the next result with no further call: 115 − 2 = 113.
            smart.value = -2f;
            Assert.Equal(113f, container.GetCalculatedValue(AttributeType.MaxHealth), 3);

            // Removing the armour drops its 10 and 5, but the smart modifier stays: 100 − 2 = 98.
            container.RemoveModifiers(armour);
            Assert.Equal(98f, container.GetCalculatedValue(AttributeType.MaxHealth), 3);
        }

        [Fact]
        public void AnItemAddedWithAMultiplierIsRemovedWholeWithTheSameMultiplier()
        {
            // The multiplier scales every part of the item: base 100 + 3 × 20 = 160, relative 3 ×
            // 10 = 30% of 160 = 48, absolute 3 × 5 = 15, total 223.
            var container = new AttributesContainer();
            var stacked = new ItemData
            {
                baseAttributeValues = new[] { Value(AttributeType.MaxHealth, 20f) },
                relativeModifiers = new[] { Value(AttributeType.MaxHealth, 10f) },
                absoluteModifiers = new[] { Value(AttributeType.MaxHealth, 5f) }
            };
            container.AddBaseAttributeValue(AttributeType.MaxHealth, 100f);

            // Three stacks, as a health-loss passive skill adds them: 160 + 30% of 160 + 15.
            container.AddModifiers(stacked, 3);
            Assert.Equal(223f, container.GetCalculatedValue(AttributeType.MaxHealth), 3);

            // Removing with the same multiplier takes off exactly what was added, which leaves the
            // 100 base.
            container.RemoveModifiers(stacked, 3);
            Assert.Equal(100f, container.GetCalculatedValue(AttributeType.MaxHealth), 3);
        }

        [Fact]
        public void AttributesRefuseAModifierWithoutABaseAndASmartModifierTwice()
        {
            var container = new AttributesContainer();
            var modifierOnly = new ItemData { relativeModifiers = new[] { Value(AttributeType.WeaponSpread, 50f) } };
            // xUnit's Assert.Throws matches the exact type, so both lines expect a plain Exception
            // and not a subclass. An attribute with a relative modifier but no base value is
            // refused both when the item is added and when the value is read.
            Assert.Throws<Exception>(() => container.AddModifiers(modifierOnly));
            Assert.Throws<Exception>(() => container.GetCalculatedValue(AttributeType.WeaponSpread));

            var smart = new SmartModifier();
            container.AddSmartModifier(AttributeType.Protection, smart);
            // Adding the same SmartModifier to the same attribute a second time is refused with
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => container.AddSmartModifier(AttributeType.Protection, smart));
        }

        [Fact]
        public void ShippedSettingsBuildEachKindOfItemAndTheItemManagerFindsEveryItemTheRulesName()
        {
            Settings settings = LoadShippedSettings();
            ItemSettings items = settings.itemSettings;

            // GetItem builds the kind of item data the settings describe. The as-casts turn a
            // wrong kind into null, which fails an assert.
            var pistol = items.GetItem(items.IndexOf("Pistol")) as WeaponItemData;
            Assert.NotNull(pistol);
            Assert.Equal(SlotType.PrimaryWeapon, pistol.slot);
            Assert.Equal(FireMode.Semi, pistol.fireMode);
            Assert.Equal(12, pistol.GetAmmoInClip());

            // A variant shares its base item's ammunition; a base item is its own base.
            int uncommon = items.IndexOf("Pistol_Uncommon");
            Assert.Equal(items.IndexOf("Pistol"), items.Items[uncommon].baseItem);
            Assert.Equal(items.IndexOf("Pistol"), items.Items[items.IndexOf("Pistol")].baseItem);

            var medkit = items.GetItem(items.IndexOf("Medkit")) as ConsumableItemData;
            Assert.Equal(ConsumableEffect.Healing, medkit.effect);
            Assert.True(medkit.EffectHealth > 0);
            Assert.IsType<PassiveSkill>(items.GetItem(items.IndexOf("Bloodlust")));
            Assert.IsType<ItemModifier>(items.GetItem(items.IndexOf("SharpGrenade")));

            var manager = new ItemManager();
            // Every private int field of ItemManager is read right after construction as an item
            // index looked up by name. A negative value fails with the field's name, so a renamed
            // item in the settings points to the field that lost it.
            foreach (var field in typeof(ItemManager).GetFields(System.Reflection.BindingFlags.Instance |
                                                                System.Reflection.BindingFlags.NonPublic))
            {
                if (field.FieldType == typeof(int))
                    Assert.True((int)field.GetValue(manager) >= 0, field.Name + " is not in the item table");
            }

            // The consumable map gives a consumable's name the same index the item table has, and
            // leaves weapons such as the pistol out.
            Assert.Equal(items.IndexOf("Grenade"), manager.consumableItemsMap["Grenade"]);
            Assert.False(manager.consumableItemsMap.ContainsKey("Pistol"));
            // Scout's passive abilities must carry at least one base attribute value.
            Assert.True(settings.GetCharacterSettings(CharacterType.Scout).passiveAbilities.baseAttributeValues.Length > 0);
        }

        [Fact]
        public void EquipmentPutsWeaponsInFreeSlotsAndItsHashRestoresThem()
        {
            ItemSettings items = LoadShippedSettings().itemSettings;
            int knife = items.IndexOf("Knife");
            int pistol = items.IndexOf("Pistol");
            int rifle = items.IndexOf("AssaultRifle");
            int sniper = items.IndexOf("SniperRifle_Rare");

            var equipment = new Equipment();
            // EquipItem returns the item it displaced, −1 when the slot was free. With
            // EquipmentSlotType.None the slot follows from the item: the knife goes to melee, the
            // first gun to primary, the second to secondary.
            Assert.Equal(-1, equipment.EquipItem(knife, EquipmentSlotType.None));
            Assert.Equal(-1, equipment.EquipItem(pistol, EquipmentSlotType.None));
            Assert.Equal(-1, equipment.EquipItem(rifle, EquipmentSlotType.None));
            Assert.Equal(knife, equipment.PeekItem(EquipmentSlotType.MeleeWeapon));
            Assert.Equal(pistol, equipment.PeekItem(EquipmentSlotType.PrimaryWeapon));
            Assert.Equal(rifle, equipment.PeekItem(EquipmentSlotType.SecondaryWeapon));

            // With both weapon slots full a new weapon replaces the primary one and hands it back.
            Assert.Equal(pistol, equipment.EquipItem(sniper, EquipmentSlotType.None));

            var remote = new Equipment();
            // A second Equipment built only from the integer hash must show the same slots, as
            // another client would see them.
            remote.EquipFromHash(equipment.itemHash);
            Assert.Equal(sniper, remote.PeekItem(EquipmentSlotType.PrimaryWeapon));
            Assert.Equal(rifle, remote.PeekItem(EquipmentSlotType.SecondaryWeapon));
            Assert.Equal(knife, remote.PeekItem(EquipmentSlotType.MeleeWeapon));
            Assert.Equal(-1, remote.PeekItem(EquipmentSlotType.Drone));
            // The lowest byte holds the primary slot's item index plus one; with that offset an
            // empty slot's −1 would read as 0.
            Assert.Equal(sniper + 1, equipment.itemHash & 0xff);
        }

        [Fact]
        public void ClientsOfOneMatchDrawTheSameNumbersFromItsSeed()
        {
            var first = new RandomXoroshiro();
            var second = new RandomXoroshiro();
            // Equal string seeds must give the same numeric seed and then the same draws.
            first.SetSeed("match-42");
            second.SetSeed("match-42");
            Assert.Equal(first.GetSeed(), second.GetSeed());

            var other = new RandomXoroshiro();
            other.SetSeed("match-43");
            bool differs = false;
            // Each generator takes one NextInt and one NextFloat per round, so all three stay in
            // step. Dropping one call on second would shift its sequence and fail the equality.
            for (int i = 0; i < 50; i++)
            {
                int value = first.NextInt(3, 9);
                // NextInt's upper bound is exclusive: (3, 9) yields 3 to 8.
                Assert.InRange(value, 3, 8);
                Assert.Equal(value, second.NextInt(3, 9));
                differs |= value != other.NextInt(3, 9);
                float f = first.NextFloat();
                Assert.InRange(f, 0f, 0.9999999f);
                second.NextFloat();
                other.NextFloat();
            }

            // Over 50 draws the other seed must differ at least once; single equal draws are
            // allowed.
            Assert.True(differs);

            // The airdrop spawn choice seeds a fresh state from the match seed the same way.
            RNGState a = default(RNGState), b = default(RNGState);
            // The static form seeds a separate RNGState from the numeric seed plus 7. Equal match
            // seeds give equal states and equal draws below 7.
            RandomXoroshiro.Seed(ref a, first.GetSeed() + 7);
            RandomXoroshiro.Seed(ref b, second.GetSeed() + 7);
            Assert.Equal(RandomXoroshiro.NextInt(ref a, 7), RandomXoroshiro.NextInt(ref b, 7));
        }

        [Fact]
        public void RecoilGrowsWithShotsUpToItsMaximumAndReturnsOverTime()
        {
            // Resets engine time so the frames below are measured from a known start.
            EngineLoop.Reset();
            var recoil = new RecoilController();
            // By the asserts, 3 is the recovery per second and 5 the cap: three shots of 2 would
            // make 6, but recoil stops at 5.
            recoil.SetRecoilParams(3f, 5f);
            recoil.AddRecoil(2f);
            recoil.AddRecoil(2f);
            recoil.AddRecoil(2f);
            Assert.Equal(5f, recoil.Recoil, 3);

            // Thirty frames of 1/30 s make one second: 3 degrees back.
            for (int i = 0; i < 30; i++)
            {
                EngineLoop.RunFrame();
                recoil.Update();
            }

            Assert.Equal(2f, recoil.Recoil, 3);

            // Reset drops the recoil to zero at once, without waiting for frames.
            recoil.Reset();
            Assert.Equal(0f, recoil.Recoil);
        }
        [Fact]
        public void JoystickGivesItsKnobOffsetAsAxesWithADeadZoneAndKeepsSprintForward()
        {
            EngineLoop.Reset();
            var joystick = new GameObject("Move").AddComponent<Joystick>();
            joystick.maxDistance = 100f;
            // Knob distances are divided by maxDistance; below deadZone the input counts as zero.
            joystick.deadZone = 0.1f;
            var pointer = new PointerEventData(null) { position = new Vector2(200f, 200f) };

            joystick.OnPointerDown(pointer);
            pointer.position = new Vector2(205f, 203f);
            // The offset (5, 3) from the press point is about 5.83 long, 0.058 of maxDistance and
            // under the 0.1 dead zone, so Magnitude is 0 while Pressed stays true.
            joystick.OnDrag(pointer);
            Assert.True(joystick.Pressed);
            Assert.Equal(0f, joystick.Magnitude);

            // Dragged past maxDistance the knob stops at the rim: full right.
            pointer.position = new Vector2(500f, 200f);
            joystick.OnDrag(pointer);
            Assert.Equal(1f, joystick.Horizontal, 3);
            Assert.Equal(0f, joystick.Vertical, 3);
            // DirectionDelta is the raw move since the previous drag position, (500, 200) − (205,
            // 203), and is not clamped to the rim.
            Assert.Equal(new Vector2(295f, -3f), joystick.DirectionDelta);

            joystick.isToggled = true;
            // Releasing the pointer clears both Pressed and the toggle.
            joystick.OnPointerUp(pointer);
            Assert.False(joystick.Pressed);
            Assert.False(joystick.isToggled);

            joystick.isToggled = true;
            // With the toggle on, Reset(true) leaves the stick pushed fully forward (vertical 1),
            // which keeps sprint.
            joystick.Reset(true);
            Assert.Equal(1f, joystick.Vertical);
            Assert.Equal(0f, joystick.Horizontal);
        }

        [Fact]
        public void BotNamesFollowTheirSeed()
        {
            // The same seed must give the same name.
            Assert.Equal(RandomUserGenerator.GenerateRandomUserName(1234UL), RandomUserGenerator.GenerateRandomUserName(1234UL));
            var names = new System.Collections.Generic.HashSet<string>();
            for (ulong seed = 0; seed < 20; seed++)
                names.Add(RandomUserGenerator.GenerateRandomUserName(seed));
            // Twenty seeds must give more than 10 distinct names: a few repeats are allowed, but
            // one name shared by most seeds is not.
            Assert.True(names.Count > 10);
        }
    }
}
