using System;
using System.IO;
using System.Net;
using Client.Advertisements;
using ClientUnity.PushNotifications;
using UnityEngine;
using UTNotifications;
using PushNotificationsComponent = Client.PushNotifications.PushNotifications;

namespace Example
{
    /// <summary>
    /// Does the engine's part of the start and no more: the first scene's root object with Main and
    /// the components Main waits for, filled as the scene would fill them, then the frame loop.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The address Main's lobby and relay proxies point at; this machine unless set.
        /// </summary>
        public const string ProxyAddressVariable = "CLIENT_PROXY_ADDRESS";
        public const string SettingsFileName = "PushNotificationsSettings.json";

        public static int Main(string[] args)
        {
            int frames;
            if (args.Length != 1 || !int.TryParse(args[0], out frames) || frames < 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <frames>");
                return 2;
            }

            Run(frames);

            Console.WriteLine("Scheduled notifications:");
            foreach (var notification in Manager.Instance.ScheduledNotifications)
            {
                Console.WriteLine("  {0} at {1:yyyy-MM-dd HH:mm}: {2} / {3}", notification.Id, notification.TriggerTime, notification.Title, notification.Text);
            }
            return 0;
        }

        /// <summary>
        /// Runs the given number of frames; the last one ends with the application's quit.
        /// </summary>
        public static void Run(int frames)
        {
            var proxy = IPAddress.Parse(Environment.GetEnvironmentVariable(ProxyAddressVariable) ?? "127.0.0.1");
            Client.Main.currentLobbyProxyIp = proxy;
            Client.Main.currentRealtimeProxyIp = proxy;
            Client.Main.proxyListCheckerUrl = "http://" + proxy + ":9000/state/";
            Client.Main.ApplicationId = "example";

            var root = new GameObject("Main");
            root.AddComponent<GameSparksInitializer>();
            root.AddComponent<GooglePlayService>();
            root.AddComponent<NotificationsManager>();
            var pushNotifications = root.AddComponent<PushNotificationsComponent>();
            JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, SettingsFileName)), pushNotifications);
            root.AddComponent<Client.Main>();
            Client.Main.InitAdvertisementProvider(new AdvertisementProvider());

            for (int i = 1; i < frames; i++)
            {
                EngineLoop.RunFrame();
            }
            EngineLoop.RunFrame();
            EngineLoop.Quit();
        }
    }
}
