/*
 * Looks up script text and names by key, reports which keys exist, gives the initial scene key and
 * builds character resource keys.
 */
namespace ADV.Resource
{
    public interface IResourceGetter
    {
        string initialSceneKey { get; }
        bool IsTextKeyEnabled(string key);
        string TextWithKey(string key, Script.Script.TextType textType);
        bool IsNameKeyEnabled(string key);
        string NameWithKey(string key);
        string CreateCharacterResourceKey(string chr, string mode, string pat);
    }
}
