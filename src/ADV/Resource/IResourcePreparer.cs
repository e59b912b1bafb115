/*
 * Maps resource keys to asset bundle keys and creates holders for bundles, general resources,
 * character patterns and voices.
 */
namespace ADV.Resource
{
    public interface IResourcePreparer
    {
        string AssetBundleKeyWithResourceKey(string rsrcKey, ResourceType type);
        AssetBundleHolder CreateAssetBundleHolder(string bndlKey);
        ResourceHolder CreateResourceHolder(ResourceSupply rsrcSply, string rsrcKey, ResourceType type);
        ResourceHolder CreateChrResourceHolder(ResourceSupply rsrcSply, string chrKey, string patKey, string rsrcKey);
        ResourceHolder CreateVoiceResourceHolder(ResourceSupply rsrcSply, string lowerSceneKey, string voiceKey);
    }

    public enum ResourceType : byte
    {
        /// <summary>
        /// Nil is zero and later members count up by one, stored in a byte.
        /// </summary>
        Nil = 0x00,
        BGM,
        Background,
        Character,
        ChrAnimation,
        EventBG,
        Init,
        Icons,
        Script,
        StageAnimation,
        SE,
        Voice,
    }
}
