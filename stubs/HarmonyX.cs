// Stand-in of what HarmonyX adds to Lib.Harmony for the plugin's host: Harmony.CreateAndPatchAll,
// handing on to Lib.Harmony's PatchAll. HarmonyX gives transpilers every branch in its long form, so
// on each method that the assembly transpiles a first-priority transpiler lengthens short branches.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace HarmonyLib
{
    public static class HarmonyX
    {
        static readonly Dictionary<OpCode, OpCode> longForms = LongForms();

        extension(Harmony)
        {
            public static Harmony CreateAndPatchAll(Assembly assembly)
            {
                var harmony = new Harmony("harmony-auto-" + System.Guid.NewGuid());
                harmony.PatchAll(assembly);
                var lengthen = new HarmonyMethod(typeof(HarmonyX), nameof(LongBranches)) { priority = Priority.First };
                foreach (var method in harmony.GetPatchedMethods().ToList())
                {
                    if (Harmony.GetPatchInfo(method).Transpilers.Any(patch => patch.owner == harmony.Id))
                        harmony.Patch(method, transpiler: lengthen);
                }
                return harmony;
            }
        }

        static Dictionary<OpCode, OpCode> LongForms()
        {
            var all = typeof(OpCodes).GetFields().Select(field => (OpCode)field.GetValue(null)).ToList();
            return all.Where(op => op.OperandType == OperandType.ShortInlineBrTarget)
                .ToDictionary(op => op, op => all.First(longOp => longOp.Name == op.Name.Substring(0, op.Name.Length - 2)));
        }

        static IEnumerable<CodeInstruction> LongBranches(IEnumerable<CodeInstruction> instructions)
        {
            foreach (var instruction in instructions)
            {
                if (longForms.TryGetValue(instruction.opcode, out var longForm))
                    instruction.opcode = longForm;
                yield return instruction;
            }
        }
    }
}
