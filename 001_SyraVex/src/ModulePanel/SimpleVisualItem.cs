using Common;

namespace SyraVex.ModulePanel
{
    /// <summary>
    /// Base of a module's panel that builds its own properties.
    /// </summary>
    public class SimpleVisualItem : NotifyChangedObject
    {
        protected ModuleTabProperties moduleTab;

        public MsgInteraction Interaction => MsgInteraction.Default;

        public virtual void UpdateLanguage()
        {
        }
    }
}
