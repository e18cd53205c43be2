/*
 * Keeps the app's state in the Settings plugin's key-value store, each property under a key equal
 * to its own name. Plain values are stored as they are, while objects go through GetObject and
 * SetObject as JSON. Every object getter deserializes a fresh copy, so changing a returned object
 * stores nothing until it is assigned back.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;

namespace Calvanix.LANNORIA.Mobile.Helpers
{
    /// <summary>
    /// The app's stored state. Objects are kept as JSON strings; setting null removes the key.
    /// </summary>
    public static class Settings
    {
        public const string ACCOUNT_AVATAR_PATH = "AccountAvatarPath_";

        /// <summary>
        /// Resolved from CrossSettings on every access rather than cached in a field.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        #region Stored values

        public static Models.AuthorizationService.Authorization Authorization
        {
            // The key comes from nameof, so renaming the property changes the key and values
            // stored earlier are no longer read.
            get => GetObject<Models.AuthorizationService.Authorization>(nameof(Authorization));
            set => SetObject(nameof(Authorization), value);
        }

        public static User MainUser
        {
            get => GetObject<User>(nameof(MainUser));
            set => SetObject(nameof(MainUser), value);
        }

        /// <summary>
        /// The profile of the number now shown, which may be a linked one.
        /// </summary>
        public static User CurrentUser
        {
            get => GetObject<User>(nameof(CurrentUser));
            set => SetObject(nameof(CurrentUser), value);
        }

        public static string CurrentUsername
        {
            get => GetString(nameof(CurrentUsername));
            set => SetString(nameof(CurrentUsername), value);
        }

        public static string Email
        {
            get => GetString(nameof(Email));
            set => SetString(nameof(Email), value);
        }

        /// <summary>
        /// Title of the chosen city.
        /// </summary>
        public static string City
        {
            get => GetString(nameof(City));
            set => SetString(nameof(City), value);
        }

        public static bool RememberMainUser
        {
            // False until first set.
            get => AppSettings.GetValueOrDefault(nameof(RememberMainUser), false);
            set => AppSettings.AddOrUpdateValue(nameof(RememberMainUser), value);
        }

        public static DateTime PasswordSentAt
        {
            // DateTime.MinValue until first set, so it reads as long ago.
            get => AppSettings.GetValueOrDefault(nameof(PasswordSentAt), DateTime.MinValue);
            set => AppSettings.AddOrUpdateValue(nameof(PasswordSentAt), value);
        }

        public static List<Account> Accounts
        {
            // Null, not an empty list, until first set or after ClearUserSettings.
            get => GetObject<List<Account>>(nameof(Accounts));
            set => SetObject(nameof(Accounts), value);
        }

        public static ProfilesData Profiles
        {
            get => GetObject<ProfilesData>(nameof(Profiles));
            set => SetObject(nameof(Profiles), value);
        }

        #endregion

        #region Methods

        public static bool Contains(string key) => AppSettings.Contains(key);

        public static string GetString(string key) => AppSettings.GetValueOrDefault(key, (string)null);

        public static void SetString(string key, string value)
        {
            // Null removes the key, so Contains then returns false; an empty string is stored as a
            // value.
            if (value == null)
            {
                AppSettings.Remove(key);
            }
            else
            {
                AppSettings.AddOrUpdateValue(key, value);
            }
        }

        /// <summary>
        /// The caller picks the key; ClearUserSettings keeps these entries unless the key matches
        /// one of its names.
        /// </summary>
        public static User GetWidgetUser(string key) => GetObject<User>(key);

        public static void SetWidgetUser(string key, User user) => SetObject(key, user);

        /// <summary>
        /// Forgets the signed-in subscriber's data; the city and the widgets' numbers stay.
        /// </summary>
        public static void ClearUserSettings()
        {
            // Authorization and PasswordSentAt are also absent from this list, so they outlive the
            // clear.
            foreach (var key in new[] { nameof(MainUser), nameof(CurrentUser), nameof(CurrentUsername), nameof(Email), nameof(RememberMainUser), nameof(Accounts), nameof(Profiles) })
            {
                AppSettings.Remove(key);
            }
        }

        private static T GetObject<T>(string key) where T : class
        {
            var json = GetString(key);
            // Null when the key is missing; stored text that is not valid JSON for T makes
            // DeserializeObject throw.
            return json == null ? null : JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Setting null goes through SetString and removes the key instead of storing "null".
        /// </summary>
        private static void SetObject(string key, object value) => SetString(key, value == null ? null : JsonConvert.SerializeObject(value));

        #endregion
    }
}
