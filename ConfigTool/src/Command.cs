using System;

namespace ConfigTool
{
    /// <summary>
    /// State handed to an OnUpdate handler. The CommandManager applies it to the command's
    /// components once the handler returns: Enabled always, Text only when the handler set one.
    /// </summary>
    public class Command
    {
        public bool Enabled = true;
        public string Text = null;
    }
}
