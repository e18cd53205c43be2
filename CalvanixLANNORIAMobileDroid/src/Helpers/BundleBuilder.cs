using Android.OS;
using Calvanix.LANNORIA.Mobile.Extensions;

namespace Calvanix.LANNORIA.Mobile.Droid.Helpers
{
    /// <summary>
    /// Что такое <see cref="BundleBuilder"/>?
    /// 
    /// SOLID принцип <code>Single responsibility</code> нарушается всякий раз, когда мы отдаём в <code>Activity</code>, <code>Fragment</code> или
    /// другой объект класса <see cref="Bundle"/> и начинаем доставать его содержимое оттуда, создавая связанность (<code>coupling</code>) между нашим кодом (классами) и тем,
    /// что на самом деле должно быть случайностью – источником данных,
    /// таких как WebApi, уровни БД (<code>data source layers</code>) или другие источники данных.
    /// 
    /// Становится понятным, что в открытом доступе хранятся данные и это нарушает также и принцип <code>Encapsulation</code>, т. е. инкапсуляции.
    /// 
    /// Простого решения этой проблемы не существует, но мы можем вычленить эту ответственность в отдельный класс. Задача класса: упаковывать данные в <code>Bundle</code> и распаковывать данные из <code>Bundle</code>.
    /// 
    /// Но, к сожалению, простое перемещение кода в отдельный класс нам ничего не даст, чтобы избежать нарушения принципов SOLID.
    /// Если мы будем передавать в конструктор (или в один из его методов) объект класса того же <code>Bundle</code>, то мы так и не вычленим код в отдельный класс, так как всё-равно будем так или иначе пользоваться публичными методами класса <code>Bundle</code>.
    /// 
    /// Нужно передавать куда-то отдельные данные, хранить их и уже только потом перевести в объект класса <code>Bundle</code>.
    ///
    /// <code>BundleBuilder</code> &mdash; класс, который действительно менее связанный и помогает нам избежать нарушения принципов SOLID.
    /// 
    /// Это так называемый <b>fluent interface</b>.
    /// <a href="https://en.wikipedia.org/wiki/Fluent_interface">Read more</a>.
    /// </summary>
    public class BundleBuilder
    {
        /// <summary>
        /// Allows a BundleBuilder to be passed where a Bundle is expected.
        /// </summary>
        public static implicit operator Bundle(BundleBuilder builder)
        {
            return builder.Build();
        }
        
        public Bundle Build()
        {
            // Returns the same Bundle instance each time, so puts made after Build still change
            // the bundle already handed out.
            return _bundle;
        }

        private readonly Bundle _bundle;

        public BundleBuilder()
        {
            _bundle = new Bundle();
        }

        /// <summary>
        /// Wraps an existing bundle and writes into it; null starts a new bundle.
        /// </summary>
        public BundleBuilder(Bundle bundle)
        {
            _bundle = bundle ?? new Bundle();
        }

        /// <summary>
        /// Strings that fail IsPresent are skipped, so the key is left unset and is not stored as
        /// null or empty.
        /// </summary>
        public BundleBuilder PutString(string key, string value)
        {
            if (value.IsPresent())
                _bundle.PutString(key, value);

            return this;
        }

        public BundleBuilder PutLong(string key, long value)
        {
            _bundle.PutLong(key, value);

            return this;
        }

        public BundleBuilder PutInt(string key, int value)
        {
            _bundle.PutInt(key, value);

            return this;
        }

        public BundleBuilder PutBool(string key, bool value)
        {
            _bundle.PutBoolean(key, value);

            return this;
        }
    }
}
