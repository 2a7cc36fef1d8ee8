using Client.Game.Attributes;
using Client.Game.Buffs;
using Client.Game.Items;
using Client.Game.Zone;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// A game without a server: the Tutorial (an easy game against a few of BotManager's bots)
    /// and the BalanceTest (the local player against standing bots placed by the scene's BotTest
    /// objects, zone off). The game's rules run here alone: what the multiplayer game would send
    /// (hits of grenades and mines, heals) is applied at once, and what its server would do for
    /// the local player is done here: its buffs tick, the zone hurts it once a second, and it
    /// wins as the last one alive.
    /// </summary>
    internal class SinglePlayerGameManger : GameManager
    {
        internal const int LocalPlayerId = 1;
        internal const int TutorialBotCount = 3;

        private readonly float[] buffTimes = new float[(int)BuffType.Count];
        private int testBotCount;
        private float zoneDamageTime;

        internal SinglePlayerGameManger(GameMode gameMode) : base(gameMode)
        {
            IsEasyMode = gameMode == GameMode.Tutorial;
            random.SetSeed(gameMode.ToString());
            LoadingSteps.Enqueue(gm => ((SinglePlayerGameManger)gm).StartGame());
        }

        internal override int LocalClientId { get { return LocalPlayerId; } }

        protected override bool AppliesPlayerDamage { get { return true; } }

        internal override void Update()
        {
            base.Update();
            if (!InitComplete)
            {
                return;
            }

            ApplyPendingDamage();
            TickLocalBuffs();
            ApplyZoneDamage();
            mineManager.pendingMines.Clear();
            mineManager.pendingMineExplosion.Clear();
            grenadeManager.pendingProjectiles.Clear();
            grenadeManager.pendingInterruption.Clear();
        }

        /// <summary>
        /// Puts the local player on the map, sets the zone and the bots.
        /// </summary>
        private void StartGame()
        {
            PlayerInfo player = LocalClient;
            player.name = "Player";
            player.lives = 1;

            Vector3 spawn = FindSpawnPoint();
            // The local player has no lobby profile here, so no active skills.
            AvatarController avatar = AvatarManager.AddAvatar(LocalPlayerId, LocalPlayerId, player.characterType,
                null, player.passiveSkillSet);
            avatar.character.transform.position = spawn;
            avatar.Equipment.EquipItem(ItemManager.knifeItemId, EquipmentSlotType.None);
            avatar.OnSpawn();
            avatar.CalculateAttributes();
            avatar.Health = avatar.MaxHealth;
            avatar.ResetWeapon(false);
            AvatarManager.SetLocalAvatar(avatar);

            ZoneInfoProcessor.disableZones = gameMode == GameMode.BalanceTest;
            ZoneInfoProcessor.SetupZone(ZoneCenters());

            if (gameMode == GameMode.BalanceTest)
            {
                foreach (BotTest botTest in Object.FindObjectsOfType<BotTest>())
                {
                    SpawnTestBot(botTest);
                }

                alivePlayersCount = testBotCount + 1;
            }
            else
            {
                BotManager.BotCount = TutorialBotCount;
                alivePlayersCount = TutorialBotCount + 1;
            }
        }

        /// <summary>
        /// A standing bot of the local player where the BotTest object is, with its weapon.
        /// </summary>
        private void SpawnTestBot(BotTest botTest)
        {
            AvatarController bot = AvatarManager.AddAvatar(BotManager.BotAvatarIdOffset + testBotCount++, LocalPlayerId,
                botTest.characterType, null, null);
            bot.IsBot = true;
            bot.character.transform.position = botTest.transform.position;
            bot.Equipment.EquipItem(ItemManager.knifeItemId, EquipmentSlotType.None);
            bot.Equipment.EquipItem(botTest.weaponId, EquipmentSlotType.None);
            bot.OnSpawn();
            bot.CalculateAttributes();
            bot.Health = bot.MaxHealth;
            bot.ResetWeapon(false);
        }

        /// <summary>
        /// The first of the scene's player spawn points, or the map's centre.
        /// </summary>
        private Vector3 FindSpawnPoint()
        {
            GameObject points = GameObject.Find("PlayerSpawnPoints");
            if (points != null && points.transform.childCount > 0)
            {
                return points.transform.GetChild(0).position;
            }

            return new Vector3((World.left + World.right) * 0.5f, 0f, (World.bottom + World.top) * 0.5f);
        }

        /// <summary>
        /// One centre a zone step, all at the map's centre, so the zone closes on the middle.
        /// </summary>
        private System.Collections.Generic.List<Vector2> ZoneCenters()
        {
            var centers = new System.Collections.Generic.List<Vector2>();
            var center = new Vector2((World.left + World.right) * 0.5f - MapOffset.x,
                (World.bottom + World.top) * 0.5f - MapOffset.z);
            int count = Mathf.Max(1, Settings.Instance.zoneSettings.zoneSteps.Length);
            for (int i = 0; i < count; i++)
            {
                centers.Add(center);
            }

            return centers;
        }

        /// <summary>
        /// The local avatar's own use of a consumable is complete (AvatarController reports it
        /// once, when the use ends; an interrupted use is not reported; the multiplayer game sends
        /// it to analytics): a medkit heals it by the item's health plus its heal bonus.
        /// </summary>
        internal override void SendAnalyticsUseConsumable(ConsumableItemData consumable)
        {
            AvatarController avatar = AvatarManager.LocalAvatar;
            if (avatar == null || consumable.effect != ConsumableEffect.Healing)
            {
                return;
            }

            int amount = (int)consumable.EffectHealth;
            amount += (int)(avatar.attributes.GetCalculatedValue(AttributeType.RelativeTakenHealBonus) * 0.01f * amount);
            avatar.Health = Mathf.Clamp(avatar.Health + Mathf.Max(0, amount), 0, avatar.MaxHealth);
        }

        /// <summary>
        /// The players hit by grenades and mines take their damage.
        /// </summary>
        private void ApplyPendingDamage()
        {
            foreach (GrenadeManager.Damage hit in grenadeManager.pendingDamage)
            {
                RequestHitPlayer(hit.culprit, hit.victimAvatar, hit.itemId, hit.damage, hit.buff);
            }

            grenadeManager.pendingDamage.Clear();

            foreach (MineManager.Damage hit in mineManager.pendingDamage)
            {
                RequestHitPlayer(hit.culpritPeer, hit.victimPeer, hit.weaponId, hit.damage, hit.buffApplied);
            }

            mineManager.pendingDamage.Clear();
        }

        /// <summary>
        /// The local player's buffs run as the bots' do: time adds up per buff and each whole
        /// period is a tick, up to the ticks left. Bleed and burn take their amount a tick (never
        /// the last point of health), knee regeneration gives its health back until the avatar
        /// rises, adrenaline heals.
        /// </summary>
        private void TickLocalBuffs()
        {
            AvatarController avatar = AvatarManager.LocalAvatar;
            if (avatar == null || avatar.CurrentState == AvatarController.State.Dead)
            {
                return;
            }

            for (int b = 0; b < (int)BuffType.Count; b++)
            {
                BuffInfo buff = avatar.GetBuffInfo((BuffType)b);
                if (buff == null || !buff.isActive || buff.remainingTicks <= 0 || buff.period <= 0f)
                {
                    buffTimes[b] = 0f;
                    if (buff != null && buff.remainingTicks <= 0)
                    {
                        buff.isActive = false;
                    }

                    continue;
                }

                buffTimes[b] += Time.deltaTime;
                int ticks = Mathf.Min((int)(buffTimes[b] / buff.period), buff.remainingTicks);
                buffTimes[b] -= buff.period * ticks;
                for (; ticks > 0 && buff.isActive; ticks--)
                {
                    Tick(avatar, buff);
                }
            }
        }

        private void Tick(AvatarController avatar, BuffInfo buff)
        {
            int remaining = buff.remainingTicks - 1;
            switch (buff.buffType)
            {
                case BuffType.Bleed:
                case BuffType.Burn:
                    avatar.Health -= (int)Mathf.Min(buff.amount, avatar.Health - 1);
                    break;
                case BuffType.KneeStateRegen:
                    var knee = Settings.Instance.kneeStateSettings;
                    avatar.Health += knee.kneeStateRegenDoT;
                    if (remaining == 0 || avatar.Health >= knee.kneeStateMaxHealth + Mathf.Abs(knee.deathHealth))
                    {
                        avatar.Health = knee.kneeStateMaxHealth;
                        avatar.RiseFromKnees();
                        remaining = 0;
                    }

                    break;
                case BuffType.FinishingAdrenaline:
                    avatar.Health = Mathf.Min(avatar.Health + (int)buff.amount, avatar.MaxHealth);
                    break;
            }

            avatar.SetBuffDuration(buff.buffType, remaining, buff.period, buff.amount);
        }

        /// <summary>
        /// Outside the safe circle the local player loses the zone's damage once a second.
        /// </summary>
        private void ApplyZoneDamage()
        {
            AvatarController avatar = AvatarManager.LocalAvatar;
            if (avatar == null || ZoneInfoProcessor.disableZones || GameTime < zoneDamageTime)
            {
                return;
            }

            zoneDamageTime = GameTime + 1f;
            ZoneInfo zone = ZoneInfoProcessor.GetZoneInfo();
            if (zone.damage > 0 && ZoneInfoProcessor.IsPointInZone(avatar.character.transform.position, zone))
            {
                ApplyDamage((int)Network.Game.DamageSource.Zone, avatar, -1, zone.damage, false);
            }
        }

        /// <summary>
        /// Every death (a bot's, and the local player's by a hit, a mine or the zone) leaves one
        /// player fewer alive; the local player alive as the last one wins.
        /// </summary>
        internal override void OnAvatarDeath(AvatarController avatar)
        {
            alivePlayersCount = Mathf.Max(0, alivePlayersCount - 1);
            AvatarController local = AvatarManager.LocalAvatar;
            if (alivePlayersCount == 1 && local != null && avatar != local && HUD != null && HUD.matchFinishedScreen != null)
            {
                HUD.matchFinishedScreen.ShowWinMessage();
                GameAudioManager.PlayWin();
            }
        }

        /// <summary>
        /// The local player died: the camera stays over the body, the match result names what
        /// killed it (a bot, itself, or the zone, a fall...) with its place, and the loss plays.
        /// </summary>
        protected override void OnLocalAvatarDeath(int killerId)
        {
            CameraController.DeathCamMode = true;
            int place = alivePlayersCount + 1;
            if (HUD != null && HUD.matchFinishedScreen != null)
            {
                if (killerId < 0)
                {
                    HUD.matchFinishedScreen.ShowLoseMessage((Network.Game.DamageSource)killerId, place);
                }
                else if (killerId == LocalPlayerId)
                {
                    HUD.matchFinishedScreen.ShowSuicideMessage(place);
                }
                else
                {
                    HUD.matchFinishedScreen.ShowLoseMessage(
                        killerId >= BotManager.BotAvatarIdOffset ? BotManager.GetBotName(killerId) : GetClient(killerId).name,
                        place);
                }
            }

            GameAudioManager.PlayLose();
            AvatarManager.SetLocalAvatar(null);
        }
    }
}
