// Stand-in for the host CAD program: loads the subassembly and calls the methods named on the command line.
using System;

class Host
{
    static void Main(string[] args)
    {
        Type type = Type.GetType("Subassembly.Rahmenbruecke_2, Rahmenbruecke_2", true);
        object subassembly = Activator.CreateInstance(type, true);
        foreach (string call in args)
            type.GetMethod(call).Invoke(subassembly, null);
    }
}
