// Stand-in for Unity's UNET weaver (a build step, not a Unity API): gives each [Command] and [ClientRpc] method of a
// NetworkBehaviour in the compiled assembly a prologue that hands the call, with its arguments, to the UNET stand-in
// (NetworkBehaviour.SendCommand / SendRpc); when the stand-in has sent the call to the other side, the method returns.
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

public static class Program
{
    const string Networking = "UnityEngine.Networking";

    public static int Main(string[] args)
    {
        string path = args[0];
        bool symbols = File.Exists(Path.ChangeExtension(path, ".pdb"));
        using (var module = ModuleDefinition.ReadModule(path, new ReaderParameters { ReadWrite = true, ReadSymbols = symbols }))
        {
            var engine = module.AssemblyReferences.First(a => a.Name == "UnityEngine");
            var behaviour = new TypeReference(Networking, "NetworkBehaviour", module, engine);
            int woven = 0;
            foreach (var type in module.GetTypes().Where(IsNetworkBehaviour))
                foreach (var method in type.Methods.Where(m => m.HasBody))
                {
                    var attribute = method.CustomAttributes.Select(a => a.AttributeType.FullName)
                        .FirstOrDefault(n => n == Networking + ".CommandAttribute" || n == Networking + ".ClientRpcAttribute");
                    if (attribute == null || IsWoven(method))
                        continue;
                    Weave(module, method, new MethodReference(attribute.EndsWith("CommandAttribute") ? "SendCommand" : "SendRpc", module.TypeSystem.Boolean, behaviour)
                    {
                        HasThis = true,
                        Parameters = { new ParameterDefinition(module.TypeSystem.String), new ParameterDefinition(new ArrayType(module.TypeSystem.Object)) }
                    });
                    woven++;
                }
            if (woven > 0)
                module.Write(new WriterParameters { WriteSymbols = symbols });
            System.Console.WriteLine("Weaver: " + woven + " network methods in " + Path.GetFileName(path));
        }
        return 0;
    }

    static bool IsNetworkBehaviour(TypeDefinition type)
    {
        for (TypeReference t = type.BaseType; t != null; t = (t as TypeDefinition)?.BaseType)
            if (t.FullName == Networking + ".NetworkBehaviour")
                return true;
        return false;
    }

    // A build that found the assembly up to date weaves it no second time.
    static bool IsWoven(MethodDefinition method)
    {
        return method.Body.Instructions.Any(i => i.Operand is MethodReference called && called.DeclaringType.FullName == Networking + ".NetworkBehaviour"
            && (called.Name == "SendCommand" || called.Name == "SendRpc"));
    }

    // if (this.SendX("Name", new object[] { arg0, arg1, ... })) return;
    static void Weave(ModuleDefinition module, MethodDefinition method, MethodReference send)
    {
        var il = method.Body.GetILProcessor();
        var body = method.Body.Instructions[0];
        var prologue = new[]
        {
            il.Create(OpCodes.Ldarg_0),
            il.Create(OpCodes.Ldstr, method.Name),
            il.Create(OpCodes.Ldc_I4, method.Parameters.Count),
            il.Create(OpCodes.Newarr, module.TypeSystem.Object),
        }.ToList();
        foreach (var parameter in method.Parameters)
        {
            prologue.Add(il.Create(OpCodes.Dup));
            prologue.Add(il.Create(OpCodes.Ldc_I4, parameter.Index));
            prologue.Add(il.Create(OpCodes.Ldarg, parameter));
            if (parameter.ParameterType.IsValueType)
                prologue.Add(il.Create(OpCodes.Box, parameter.ParameterType));
            prologue.Add(il.Create(OpCodes.Stelem_Ref));
        }
        prologue.Add(il.Create(OpCodes.Call, send));
        prologue.Add(il.Create(OpCodes.Brfalse, body));
        prologue.Add(il.Create(OpCodes.Ret));
        foreach (var instruction in prologue)
            il.InsertBefore(body, instruction);
    }
}
