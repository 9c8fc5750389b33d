/*
 * Stores and reads app settings in the platform settings store, using as key the name of the
 * property that a lambda such as () => Foo points to. Any lambda that is not a member access
 * throws on the cast.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Care.Mobile.Service
{
    public class SettingsServiceBase
    {
        /// <summary>
        /// Read on each access, so every call uses whatever store CrossSettings.Current holds at
        /// that moment.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        private bool Contains<T>(
           Expression<Func<T>> setting)
        {
            var property = ((MemberExpression)setting.Body).Member
                               as PropertyInfo;

            if (property == null)
            {
                return false;
            }

            return AppSettings.Contains(property.Name);
        }

        protected void AddOrUpdate<T>(Expression<Func<T>> setting, object value)
        {
            var property = ((MemberExpression)setting.Body).Member as PropertyInfo;

            if (property != null)
            {
                // Converts to the property's declared type, e.g. the string "5" for an int
                // property becomes 5.
                var convertedValue = Convert.ChangeType(value, property.PropertyType);

                // The dynamic cast picks the AddOrUpdateValue overload at run time from the
                // converted value's type.
                AppSettings.AddOrUpdateValue(property.Name, (dynamic)convertedValue);
            }
        }

        protected T GetValueOrDefault<T, TT>(
           Expression<Func<TT>> setting,
           T defaultValue = default(T))
        {
            var property = ((MemberExpression)setting.Body).Member
                               as PropertyInfo;

            if (property != null)
            {
                return AppSettings.GetValueOrDefault(property.Name, (dynamic)defaultValue);
            }
            // Reached when the member is a field; returns default(T), not the passed default.
            return default(T);
        }
    }
}
