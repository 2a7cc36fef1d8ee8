/*
 * Pushes the local avatar's reload state to a set of indicator implementations on each Update. The
 * state is whether the current weapon is reloading, the current slot (0 when isPrimaryOnLeft, else
 * 1) and the weapon state progress. Implementors are kept in a stack without duplicates, so they
 * are visited newest first.
 */
using System;
using System.Collections.Generic;

namespace Client.Game.HUD.ReloadingIndicator
{
    class ReloadingIndicatorsManager
    {
        AvatarManager avatarManager;
        Stack<IReloadingIndicatorImpl> implementors;

        public ReloadingIndicatorsManager(AvatarManager avatarManager)
        {
            SetAvatarManager(avatarManager);
            implementors = new Stack<IReloadingIndicatorImpl>();
        }

        public ReloadingIndicatorsManager(AvatarManager avatarManager, IEnumerable<IReloadingIndicatorImpl> implementors)
        {
            SetAvatarManager(avatarManager);
            this.implementors = new Stack<IReloadingIndicatorImpl>();

            foreach(var impl in implementors)
            {
                AddImplementor(impl);
            }
        }

        public ReloadingIndicatorsManager SetAvatarManager(AvatarManager avatarManager)
        {
            this.avatarManager = avatarManager;
            return this;
        }

        public ReloadingIndicatorsManager AddImplementor(IReloadingIndicatorImpl implementor)
        {
            // Adding an instance that is already held does nothing.
            if(implementors.Contains(implementor))
                return this;

            implementors.Push(implementor);
            return this;
        }

        public void ClearImplementors()
        {
            implementors.Clear();
        }

        public void Update()
        {
            // With no avatar manager or no local avatar, nothing is called, so the indicators keep
            // the state they last showed.
            if(avatarManager == null)
                return;

            var localAvatar = avatarManager.LocalAvatar;
            if(localAvatar == null)
                return;

            bool reloading = (localAvatar.CurWeaponState == AvatarController.WeaponState.Reloading);
            int currentSlot = localAvatar.character.isPrimaryOnLeft ? 0 : 1;
            foreach(var impl in implementors)
            {
                // SetReloading runs before SetReloadingProgress because both shown implementations
                // ignore progress unless their reloading flag is set.
                impl.SetReloading(reloading, currentSlot);
                impl.SetReloadingProgress(localAvatar.WeaponStateProgress);
                impl.Update();
            }
        
        }
    }
}
