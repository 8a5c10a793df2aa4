// A short example host: it does the map editor's part in loading the plug-in, and no more.
// Usage: Example.exe <map file> <tag number>
using System;
using System.Windows.Forms;

namespace Example
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            HEPlugin.HEPlugin plugin = new HEPlugin.HEPlugin();
            plugin.OpenMap(args[0]);
            plugin.LoadTag(int.Parse(args[1]));
            plugin.Dock = DockStyle.Fill;

            Form form = new Form();
            form.Text = plugin.PluginName() + " by " + plugin.PluginAuthor() + " " + plugin.GetVersion()
                + " (" + string.Join(", ", plugin.TagType()) + ")";
            form.ClientSize = plugin.Size;
            form.Controls.Add(plugin);
            form.FormClosed += delegate { if (plugin.GetOpened()) plugin.CloseMap(); };
            Application.Run(form);
        }
    }
}
