/*
 * Keeps one storage device chosen through the platform selector, spread over frames:
 * PromptForDevice only sets a flag, and the next Update opens the selector once the Guide is not
 * showing. The selector's callback stores the result in Device and records whether it is
 * connected, and each Update then watches that connection. A cancel and a lost device both go
 * through Raise, which runs the matching handler and sets the prompt flag again when the handler
 * answers with anything but None.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace StarCross
{
    /// <summary>
    /// Answer a handler writes into the event args; Raise treats Prompt and Force alike, and either
    /// one opens the selector again on a later Update.
    /// </summary>
    public enum StorageDeviceSelectorEventResponse
    {
        None = 0,
        Prompt = 1,
        Force = 2,
    }

    public class StorageDeviceEventArgs : EventArgs
    {
        public StorageDeviceSelectorEventResponse EventResponse;
    }

    /// <summary>
    /// Picks the storage device on the update after PromptForDevice and keeps it in Device;
    /// tells when no device was chosen or the chosen one went away, and prompts again when the handler asks
    /// </summary>
    public class StorageDeviceManager : GameComponent
    {
        public StorageDevice Device;
        /// <summary>
        /// Read only at the moment the selector is started, so a change takes effect on the next
        /// prompt.
        /// </summary>
        public PlayerIndex PlayerToPrompt;
        public event EventHandler<StorageDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<StorageDeviceEventArgs> DeviceDisconnected;
        /// <summary>
        /// Set by PromptForDevice and Raise, cleared as the selector opens, so one request opens it
        /// once.
        /// </summary>
        bool showSelector;
        /// <summary>
        /// True only while a connected device is held; clearing it before raising the event makes
        /// the disconnect fire once per loss, not every frame.
        /// </summary>
        bool wasConnected;

        public StorageDeviceManager(Game game)
            : base(game)
        {
        }

        public void PromptForDevice()
        {
            showSelector = true;
        }

        public override void Update(GameTime gametime)
        {
            // wasConnected is tested first, so Device is not read while it is still null.
            if (wasConnected && !Device.IsConnected)
            {
                wasConnected = false;
                Raise(DeviceDisconnected);
            }
            // While the Guide is visible the flag stays set and the prompt waits for a later
            // frame.
            if (showSelector && !Guide.IsVisible)
            {
                showSelector = false;
                StorageDevice.BeginShowSelector(PlayerToPrompt, SelectorClosed, null);
            }
            base.Update(gametime);
        }

        void SelectorClosed(IAsyncResult result)
        {
            Device = StorageDevice.EndShowSelector(result);
            // A null result, as when the selector is closed without a choice, counts as not
            // connected.
            wasConnected = Device != null && Device.IsConnected;
            if (!wasConnected)
            {
                Raise(DeviceSelectorCanceled);
            }
        }

        void Raise(EventHandler<StorageDeviceEventArgs> handler)
        {
            StorageDeviceEventArgs args = new StorageDeviceEventArgs();
            if (handler != null)
            {
                handler(this, args);
            }
            // With no subscriber the response stays None, so no new prompt follows.
            if (args.EventResponse != StorageDeviceSelectorEventResponse.None)
            {
                showSelector = true;
            }
        }
    }
}
