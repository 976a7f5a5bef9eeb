using System;

namespace SyraVex.ModulePanel
{
    /// <summary>
    /// A button whose click calls OnClick.
    /// </summary>
    public class ButtonSyncProperty : ButtonBaseProperty
    {
        public Action<ButtonSyncProperty> OnClick { get; set; }
    }
}
