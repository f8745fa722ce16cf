using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DordaVel
{
    /// <summary>
    /// Base of the objects that carry user strings.
    /// </summary>
    [Serializable]
    [JsonObject]
    public abstract class CustomClassWithUsersStrings
    {
        /// <summary>
        /// 用户字符串
        /// </summary>
        [JsonProperty("UserStrings")]
        internal Dictionary<string, string> UserStrings = new Dictionary<string, string>();

        /// <summary>
        /// 设置UserStrings
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetUserString (string key, string value)
        {
            // The indexer setter adds a missing key or overwrites an existing one. A null key
            // throws here, and the same null key throws again from Add.
            try
            { 
                UserStrings[key] = value;
            }
            catch (Exception)
            {
                UserStrings.Add(key, value);
            }
            
        }

        /// <summary>
        /// 设置UserStringsDic
        /// </summary>
        /// <param name="dic"></param>
        public void SetUserStringsDic(Dictionary<string, string> dic)
        {
            // The passed dictionary is stored by reference, not copied. Later changes on either
            // side are shared, and null is accepted as is.
            UserStrings = dic;
        }

        /// <summary>
        /// 获取UserStringsDic
        /// </summary>
        /// <returns></returns>

        public Dictionary<string, string> GetUserStringsDic()
        {
            // This returns the live dictionary, so edits by the caller change this object's user
            // strings.
            return UserStrings;
        }

        /// <summary>
        /// 根据Key获取value
        /// </summary>
        /// <param name="key">输入的key</param>
        /// <returns></returns>

        public string GetUserString(string key)
        {
            // A missing key leaves value at its default, so an absent key returns null. A null key
            // throws.
            UserStrings.TryGetValue(key, out string value);
            return value;
        }
    }
}
