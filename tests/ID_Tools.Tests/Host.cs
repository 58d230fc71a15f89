// Test helper: places a component in the stand-in host as the example does, sets its inputs,
// clicks its menu items, solves it and reads its outputs.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace ID_Tools.Tests
{
    static class Host
    {
        /// <summary>Sets input <paramref name="index"/> to the given values.</summary>
        public static T Set<T>(this T c, int index, params object[] values) where T : GH_Component
        {
            c.Params.Input[index].PersistentData.Clear();
            c.Params.Input[index].PersistentData.AddRange(values);
            return c;
        }

        public static T Wire<T>(this T c, int input, GH_Component from, int output) where T : GH_Component
        {
            c.Params.Input[input].AddSource(from.Params.Output[output]);
            return c;
        }

        public static T Solved<T>(this T c) where T : GH_Component
        {
            c.Solve();
            return c;
        }

        /// <summary>Clicks a context-menu item by its text, as a user does.</summary>
        public static T Click<T>(this T c, string text) where T : GH_Component
        {
            c.BuildContextMenu().Items.OfType<ToolStripMenuItem>().First(i => i.Text == text).PerformClick();
            return c;
        }

        public static bool IsChecked(this GH_Component c, string text) =>
            c.BuildContextMenu().Items.OfType<ToolStripMenuItem>().First(i => i.Text == text).Checked;

        /// <summary>Saves the component's settings and reads them into a new one.</summary>
        public static T RoundTrip<T>(this T c) where T : GH_Component, new()
        {
            var chunk = new GH_Chunk();
            c.Write(chunk);
            var copy = new T();
            copy.Read(chunk);
            return copy;
        }

        /// <summary>The values of an output, unwrapped from their goo.</summary>
        public static List<object> Out(this GH_Component c, int index) =>
            c.Params.Output[index].VolatileData.Branches.SelectMany(b => b).Select(g => g?.ScriptVariable()).ToList();

        public static TValue Out<TValue>(this GH_Component c, int index) => (TValue)c.Out(index).Single();

        public static List<TValue> Outs<TValue>(this GH_Component c, int index) => c.Out(index).Cast<TValue>().ToList();

        /// <summary>What the component's preview draws.</summary>
        public static List<(string Kind, object Item, System.Drawing.Color Color)> Preview(this GH_Component c)
        {
            var args = new GH_PreviewArgs();
            c.DrawViewportWires(args);
            return args.Display.Drawn;
        }
    }
}
