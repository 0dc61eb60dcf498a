// Stand-in for the proxy template that the host CAD program ships beside its executable.
// It draws nothing: each call prints the filled placeholders and its own name.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        static void Say(string call)
        {
            Console.WriteLine("%SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy% " + call);
        }

        public void Draw() { Say("Draw"); }
        public void GetLogicalNames() { Say("GetLogicalNames"); }
        public void GetInputParameters() { Say("GetInputParameters"); }
        public void GetOutputParameters() { Say("GetOutputParameters"); }
    }
}
