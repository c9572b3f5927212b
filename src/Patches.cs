/*
 * Harmony patches that loosen building rules while Alt is held: the build and Dyson-brush
 * condition checks report success, and the node brush's per-frame update is fully replaced to
 * honour that override while still enforcing the latitude limit. A transpiler also rewrites one
 * branch in PrepareBuild. A prefix returning false skips the game's method and returning true lets
 * it run unchanged. The attribute pairs on each class name the target type and method that the
 * plugin's PatchAll binds.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using HarmonyLib;
using System.Reflection;
using System.Reflection.Emit;

namespace BuildAnywhere
{
    [HarmonyPatch("PrepareBuild")]
    [HarmonyPatch(typeof(PlayerAction_Build))]
    public static class PlayerAction_Build_PrepareBuild_Patch
    {

        /// <summary>
        /// Scans the IL for the ten-instruction sequence that tests handPrefabDesc, a call result
        /// and handPrefabDesc.minerType == 2, and rewrites only its first match in place.
        /// </summary>
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var instrList = instructions.ToList();
            for (var i = 0; i < instrList.Count; i++)
            {
                if (instrList[i].opcode == OpCodes.Ldarg_0
                 && instrList[i + 1].opcode == OpCodes.Ldfld
                 && ((FieldInfo)instrList[i + 1].operand).Name == "handPrefabDesc"
                 && instrList[i + 2].opcode == OpCodes.Brfalse
                 && instrList[i + 3].opcode == OpCodes.Call
                 && instrList[i + 4].opcode == OpCodes.Brfalse
                 && instrList[i + 5].opcode == OpCodes.Ldarg_0
                 && instrList[i + 6].opcode == OpCodes.Ldfld
                 && ((FieldInfo)instrList[i + 6].operand).Name == "handPrefabDesc"
		 && instrList[i + 7].opcode == OpCodes.Ldfld
                 && ((FieldInfo)instrList[i + 7].operand).Name == "minerType"
                 && instrList[i + 8].opcode == OpCodes.Ldc_I4_2
                 && instrList[i + 9].opcode == OpCodes.Bne_Un
                   )
                {
                    // Matched instructions are overwritten rather than removed, so list indices
                    // and any labels attached to them stay valid.
                    instrList[i + 2].opcode = OpCodes.Brfalse_S;

			// The second branch now tests the static VFInput.control field instead of the call
			// result.
			instrList[i + 3].opcode = OpCodes.Ldsfld;
			instrList[i + 3].operand = typeof(VFInput).GetField("control");

                    instrList[i + 4].opcode = OpCodes.Brfalse_S;
                    // Blanking the minerType == 2 comparison makes the guarded code run whenever
                    // handPrefabDesc is non-null and VFInput.control is truthy.
                    instrList[i + 5].opcode = OpCodes.Nop;
                    instrList[i + 5].operand = null;
                    instrList[i + 6].opcode = OpCodes.Nop;
                    instrList[i + 6].operand = null;
                    instrList[i + 7].opcode = OpCodes.Nop;
                    instrList[i + 7].operand = null;
                    instrList[i + 8].opcode = OpCodes.Nop;
                    instrList[i + 8].operand = null;
                    instrList[i + 9].opcode = OpCodes.Nop;
                    instrList[i + 9].operand = null;
                    // Only the first occurrence is patched; if the pattern is never found the
                    // method is returned unchanged.
                    break;
                }
            }
            return instrList.AsEnumerable();
        }
    }



    [HarmonyPatch("CheckBuildConditions")]
    [HarmonyPatch(typeof(PlayerAction_Build))]
    public static class PlayerAction_Build_CheckBuildConditions_Patch
    {
        /// <summary>
        /// With Alt held the original check is skipped and the build is reported as allowed;
        /// otherwise the game's check runs normally.
        /// </summary>
        public static bool Prefix(ref bool __result)
        {
            if (VFInput.alt)
            {
                __result = true;
                return false;
            }

            return true;
        }
    }

    [HarmonyPatch("CheckCondition")]
    [HarmonyPatch(typeof(UIDysonBrush_Node))]
    public static class UIDysonBrush_Node_CheckCondition_Patch
    {
        /// <summary>
        /// Zero is the condition value that _OnUpdate below treats as buildable, so Alt forces a
        /// node placement to pass.
        /// </summary>
        public static bool Prefix(ref UIDysonBrush_Node.BuildCondition __result, ref Vector3 posn)
        {
            if (VFInput.alt)
            {
                __result = 0;
                return false;
            }

            return true;
        }
    }

    [HarmonyPatch("CheckCondition")]
    [HarmonyPatch(typeof(UIDysonBrush_Frame))]
    public static class UIDysonBrush_Frame_CheckCondition_Patch
    {
        /// <summary>
        /// Same Alt override for frames drawn between two nodes; the original check is skipped
        /// entirely.
        /// </summary>
        public static bool Prefix(ref UIDysonBrush_Frame.BuildCondition __result, ref Vector3 beginn, ref Vector3 endn, ref int beginId, ref int endId)
        {
            if (VFInput.alt)
            {
                __result = 0;
                return false;
            }

            return true;
        }
    }
    [HarmonyPatch("_OnUpdate")]
    [HarmonyPatch(typeof(UIDysonBrush_Node))]
    public static class UIDysonBrush_Node__OnUpdate_Patch
    {
        /// <summary>
        /// Replaces the node brush's whole per-frame update, since every path returns false and the
        /// original never runs.
        /// </summary>
        public static bool Prefix(UIDysonBrush_Node __instance)
        {
            UIDysonBrush_Node node = __instance;
            // Right click leaves node brush mode for selection without drawing a preview this
            // frame.
            if (Input.GetMouseButtonDown(1))
            {
                node.dysonPanel.brushMode = UIDysonPanel.EBrushMode.Select;
                return false;
            }
            // When the pointer is over a blocking UI zone, the preview is hidden and reset and the
            // grid is highlighted.
            if (UIBlockZone.blocked)
            {
                node.preview.transform.position = Vector3.zero;
                node.preview.transform.rotation = Quaternion.identity;
                node.preview.SetActive(value: false);
                node.lastCalcPos = Vector3.zero;
                node.collideWithOtherNodes = false;
                node.previewRenderer.sharedMaterial = node.previewWhiteMat;
                // A gridMode outside 1 up to Length minus one falls back to grid 0, e.g. gridMode
                // 0 or 7 with five grids uses drawingGrids[0].
                UIDysonDrawingGrid layerGrid = ((node.layer.gridMode > 0 && node.layer.gridMode < node.dysonPanel.drawingGrids.Length) ? node.dysonPanel.drawingGrids[node.layer.gridMode] : node.dysonPanel.drawingGrids[0]);
                layerGrid.highlight = true;
                return false;
            }
            UICursor.SetCursor(ECursor.Brush);
            UIDysonDrawingGrid[] drawingGrids = node.dysonPanel.drawingGrids;
            UIDysonDrawingGrid grid = ((node.layer.gridMode > 0 && node.layer.gridMode < drawingGrids.Length) ? drawingGrids[node.layer.gridMode] : drawingGrids[0]);
            Camera cam = node.dysonPanel.screenCamera;
            Vector3 localPosition = cam.transform.localPosition;
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            // Default preview point is halfway along the camera distance, used when the ray misses
            // the grid.
            Vector3 stepPosn = ray.GetPoint(localPosition.magnitude * 0.5f);
            Quaternion stepRotation = Quaternion.identity;
            if (grid.RaySnap(ray, out var pos))
            {
                // check if brush attempts to create node north of desired latitude
                int latitude = Mathf.RoundToInt(Mathf.Asin(Mathf.Clamp01(Mathf.Abs(pos.y))) * Mathf.Rad2Deg);
                int maxLatitude = Mathf.RoundToInt(GameMain.history.dysonNodeLatitude);
                Vector3 nodePos = pos * node.layer.orbitRadius;
                // Scales the orbit position into panel space, e.g. orbitRadius 40000 gives a
                // preview 10 units from the centre.
                stepPosn = nodePos * 0.00025f;
                stepRotation = Maths.SphericalRotation(pos, 0f);
            
                // Applies the layer's current rotation so the preview follows the rotated shell.
                stepPosn = node.layer.currentRotation * stepPosn;
                stepRotation = node.layer.currentRotation * stepRotation;


                node.RecalcCollides(pos);
                UIDysonBrush_Node.BuildCondition condition = node.CheckCondition(pos);

                // Alt clears both collision and condition, but the latitude test that follows can
                // still block placement.
                if (VFInput.alt) 
                {
                    node.collideWithOtherNodes = false;
                    condition = 0;
                }

                if (latitude > maxLatitude)
                {
                    condition = UIDysonBrush_Node.BuildCondition.NorthOfDesiredLatitude;
                    grid.highlight = true;
                }

                // Shell and latitude failures get their own messages; the third message is
                // suppressed when overrideWithOtherNodes is set, though the build is still
                // refused.
                if (node.collideWithOtherNodes || condition != 0)
                {
                    if (condition == UIDysonBrush_Node.BuildCondition.Shell)
                    {
                        node.dysonPanel.ShowBrushCursorError("不能位于壳上");
                    }
                    else if (condition == UIDysonBrush_Node.BuildCondition.NorthOfDesiredLatitude)
                    {
                        node.dysonPanel.ShowBrushCursorError("超出应力系统");
                    }
                    else if (!node.overrideWithOtherNodes)
                    {
                        node.dysonPanel.ShowBrushCursorError("布局太拥挤");
                    }
                }
                node.previewRenderer.sharedMaterial = ((node.collideWithOtherNodes || condition != 0) ? node.previewErrMat : node.previewOkMat);
                // Builds on left click only when no collision and no failing condition remain.
                if (Input.GetMouseButtonDown(0) && !node.collideWithOtherNodes && condition == 0)
                {
                    node.layer.NewDysonNode(node.nodeProtoId, nodePos);
                    GameMain.gameScenario.NotifyOnPlanDysonNode();
                    // Clearing lastCalcPos matches every other path that leaves or changes the
                    // brush state.
                    node.lastCalcPos = Vector3.zero;
                }
            }
            else
            {
                // Ray missed the drawing grid, so the preview is left at the default point with
                // the out-of-range error.
                node.lastCalcPos = Vector3.zero;
                node.collideWithOtherNodes = false;
                node.previewRenderer.sharedMaterial = node.previewWhiteMat;
                node.dysonPanel.ShowBrushCursorError("超出绘制范围");
                grid.highlight = true;
            }
            // Every path reaching here shows the preview at the computed position and rotation.
            node.preview.transform.position = stepPosn;
            node.preview.transform.rotation = stepRotation;
            node.preview.SetActive(value: true);
            return false;
        }
    }
}
