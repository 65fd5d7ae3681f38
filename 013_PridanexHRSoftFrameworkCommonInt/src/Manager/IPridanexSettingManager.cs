/*
 * Key-based settings contract. Values come back as an untyped object that must be cast,
 * SaveSetting reports success, and saveInDb defaults to true.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Manager
{
    public interface IPridanexSettingManager
    {
        void DeleteSetting(string key);

        object GetSetting(string key);

        bool SaveSetting(string key, object settings, bool saveInDb = true);
    }
}
