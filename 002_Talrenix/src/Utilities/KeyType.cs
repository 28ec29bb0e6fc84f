namespace Talrenix.Utilities
{
    /// <summary>
    /// Used in conjunction with the source indexer and
    /// is represented via a string value key, typically
    /// static readonly in the configuration file to ensure
    /// that a configured value will be returned from the 
    /// given key or the default value.
    /// </summary>
    /// <typeparam name="T">Generic Type</typeparam>
    public struct KeyType<T> 
    {
        /// <summary>
        /// The key for the given value
        /// </summary>
        public readonly string Key;
        /// <summary>
        /// The default value for the given value
        /// </summary>
        public readonly T Default;

        public KeyType(string key, T defaultValue)
        {
            this.Key = key;
            this.Default = defaultValue;
        }

        /// <summary>
        /// Two keys are equal when both Key and Default match. A non-KeyType object is caught as a
        /// cast failure, and a null obj is never equal, so the result is false. A null Default on
        /// this side throws NullReferenceException.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            try
            {
                KeyType<T> that = (KeyType<T>)obj;
                return that.Default.Equals(Default) && that.Key.Equals(Key);
            }
            catch (System.InvalidCastException)
            {
                return false;
            }
        }

        /// <summary>
        /// Hashes only Key. That is consistent with Equals, since equal instances always share the
        /// same Key.
        /// </summary>
        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        public static bool operator ==(KeyType<T> a, KeyType<T> b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(KeyType<T> a, KeyType<T> b)
        {
            return !a.Equals(b);
        }
    }

}
