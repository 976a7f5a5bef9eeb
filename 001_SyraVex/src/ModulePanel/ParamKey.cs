namespace SyraVex.ModulePanel
{
    /// <summary>
    /// An argument of a formatted text: the language string of Key, or the literal Name.
    /// </summary>
    public class ParamKey
    {
        public string Key { get; protected set; }
        public string Name { get; protected set; }

        public string Text => Key != null ? LanguageDictionary.STRING(Key) : Name;

        public static ParamKey AddKey(string key)
        {
            return new ParamKey { Key = key };
        }

        public static ParamKey AddName(string name)
        {
            return new ParamKey { Name = name };
        }
    }

    /// <summary>
    /// An argument of a tooltip's text.
    /// </summary>
    public class ParamKeyTooltip : ParamKey
    {
        public static new ParamKeyTooltip AddName(string name)
        {
            return new ParamKeyTooltip { Name = name };
        }
    }
}
