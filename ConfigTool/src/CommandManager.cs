/*
 * Refreshes the Enabled state and text of form controls and tool strip items on every
 * Application.Idle event. AddCommand finds the target's public OnUpdate<name>(Command) method by
 * reflection and stores it with the command's components. OnIdle then calls each handler with a
 * fresh Command and copies the result onto those components. The idle handler is attached once, on
 * the first AddCommand, and detached only when that first target is disposed, which ends the
 * updates for the commands of every target.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace ConfigTool
{
    /// <summary>
    /// Keeps the state of a form's controls up to date. Each time the application goes idle, the
    /// public OnUpdate&lt;name&gt;(Command) method of the target is called for every command, and
    /// the result is applied to the command's components. Updates stop when the target is
    /// disposed.
    /// </summary>
    public class CommandManager
    {
        public enum CallbackType
        {
            OnUpdate,
        }

        private class CommandEntry
        {
            public object Target;
            public MethodInfo OnUpdate;
            public Component[] Components;
        }

        private List<CommandEntry> m_commands = new List<CommandEntry>();
        /// <summary>
        /// Guards the Idle subscription so that later AddCommand calls don't attach OnIdle again,
        /// which would run every handler more than once per idle pass.
        /// </summary>
        private bool m_started = false;

        public void AddCommand(string name, Form target, Component[] components, CallbackType callbackType)
        {
            CommandEntry entry = new CommandEntry();
            entry.Target = target;
            // The lookup is by exact name, so OnUpdate plus "Save" looks for OnUpdateSave, and it
            // matches only a public method taking a single Command.
            entry.OnUpdate = target.GetType().GetMethod(callbackType.ToString() + name, new Type[] { typeof(Command) });
            entry.Components = components;
            m_commands.Add(entry);

            if (!m_started)
            {
                m_started = true;
                Application.Idle += new EventHandler(OnIdle);
                target.Disposed += delegate(object sender, EventArgs e)
                {
                    Application.Idle -= new EventHandler(OnIdle);
                };
            }
        }

        private void OnIdle(object sender, EventArgs e)
        {
            foreach (CommandEntry entry in m_commands)
            {
                // Each pass starts from Enabled true and no text, so a handler that sets nothing
                // re-enables its components.
                Command cmd = new Command();
                entry.OnUpdate.Invoke(entry.Target, new object[] { cmd });

                foreach (Component component in entry.Components)
                {
                    if (component is Control)
                    {
                        Control control = (Control)component;
                        // Written only when different, so an idle pass with no change sets no
                        // property.
                        if (control.Enabled != cmd.Enabled)
                            control.Enabled = cmd.Enabled;
                        if (cmd.Text != null && control.Text != cmd.Text)
                            control.Text = cmd.Text;
                    }
                    else if (component is ToolStripItem)
                    {
                        ToolStripItem item = (ToolStripItem)component;
                        if (item.Enabled != cmd.Enabled)
                            item.Enabled = cmd.Enabled;
                        if (cmd.Text != null && item.Text != cmd.Text)
                            item.Text = cmd.Text;
                    }
                }
            }
        }
    }
}
