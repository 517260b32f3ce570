/*
 * Keeps one process-wide copy of the application settings and tells listeners when it is replaced.
 * The instance is created lazily under one lock, and the settings are swapped under a second lock.
 * The change event is raised after that lock is released. OnAppSettingsUpdated fetches fresh
 * settings from the sending facade and assigns them through the property, so every update also
 * raises the event.
 */
using System;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.General {
    public class ApplicationSettingsSingleton {
        public event EventHandler SettingsChangedEvent;
        private static object _lock = new object();
        private static object _appSettingsLock = new object();
        private static ApplicationSettingsSingleton _instance;
        private ApplicationSettings _appSettings;

        public static ApplicationSettingsSingleton Instance {
            get {
                // Double-checked creation: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each building one.
                if (_instance == null) {
                    lock (_lock) {
                        if (_instance == null)
                            _instance = new ApplicationSettingsSingleton();
                    }
                }

                return _instance;
            }
        }

        public ApplicationSettings ApplicationSettings {
            get { return _appSettings; }
            set {
                lock (_appSettingsLock) {
                    _appSettings = value;
                }

                SettingsChangedEvent?.Invoke(_instance, EventArgs.Empty);
            }
        }

        public async void OnAppSettingsUpdated(object sender, GenericEvent<bool> genericEvent) {
            // A sender of any other type is ignored, and the current settings and listeners stay
            // untouched.
            var facade = sender as ISettingsFacade;
            if (facade != null) {
                ApplicationSettings = await facade.GetApplicationSettings();
            }
        }
    }
}
