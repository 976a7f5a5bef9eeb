namespace SyraVex.ModulePanel
{
    /// <summary>
    /// Converts between a register and what the panel shows: &lt;ushort, double&gt; turns the user's
    /// number into the register value, &lt;string, ushort&gt; turns the register value into text.
    /// </summary>
    public delegate TResult ProcessingDelegate<TResult, TArg>(TArg value);
}
