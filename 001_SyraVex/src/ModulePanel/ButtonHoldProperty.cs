using System;

namespace SyraVex.ModulePanel
{
    /// <summary>
    /// A button held down: pressing it calls OnMouseDown and releasing it OnMouseUp.
    /// </summary>
    public class ButtonHoldProperty : ButtonSyncProperty
    {
        public Action<ButtonSyncProperty> OnMouseDown { get; set; }
        public Action<ButtonSyncProperty> OnMouseUp { get; set; }
    }
}
