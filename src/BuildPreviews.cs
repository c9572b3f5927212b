using System;
using HarmonyLib;
using NGPT;
using UnityEngine;

namespace BuildAnywhere;

[HarmonyPatch(typeof(PlayerAction_Build))]
[HarmonyPatch("DetermineBuildPreviews")]
public static class PlayerAction_Build_DetermineBuildPreviews_Patch
{
	public static bool Prefix(PlayerAction_Build __instance)
	{
		PlayerAction_Build playerAction_Build = __instance;
		CommandState cmd = playerAction_Build.controller.cmd;
		playerAction_Build.waitConfirm = false;
		bool inserterTipShown = false;
		bool beltTipShown = false;
		if (playerAction_Build.handPrefabDesc == null)
		{
			if (cmd.mode == 4)
			{
				int[] consumeRegister = GameMain.statistics.production.factoryStatPool[playerAction_Build.factory.index].consumeRegister;
				if (playerAction_Build.reformSize < 1)
				{
					playerAction_Build.reformSize = 1;
				}
				else if (playerAction_Build.reformSize > 10)
				{
					playerAction_Build.reformSize = 10;
				}

				if ((playerAction_Build.reformCenterPoint - playerAction_Build.player.position).sqrMagnitude > playerAction_Build.player.mecha.buildArea * playerAction_Build.player.mecha.buildArea)
				{
					if (!VFInput.onGUI)
					{
						playerAction_Build.cursorText = StringTranslate.Translate("目标超出范围");
						playerAction_Build.cursorWarning = true;
						UICursor.SetCursor(ECursor.Forbidden);
					}
				}
				else
				{
					if (!VFInput.onGUI)
					{
						UICursor.SetCursor(ECursor.Reform);
					}

					bool sizeChanged = false;
					if (VFInput._reformPlusKey.onDown)
					{
						if (playerAction_Build.reformSize < 10)
						{
							playerAction_Build.reformSize++;
							sizeChanged = true;
							for (int i = 0; i < playerAction_Build.reformSize * playerAction_Build.reformSize; i++)
							{
								playerAction_Build.reformIndices[i] = -1;
							}
						}
					}
					else if (VFInput._reformMinusKey.onDown && playerAction_Build.reformSize > 1)
					{
						playerAction_Build.reformSize--;
						sizeChanged = true;
					}

					float reformRadius = 0.99094594f * playerAction_Build.reformSize;
					int sandCost = playerAction_Build.factory.ComputeFlattenTerrainReform(playerAction_Build.reformPoints, playerAction_Build.reformCenterPoint, reformRadius, playerAction_Build.reformPointsCount);
					if (playerAction_Build.cursorValid && !VFInput.onGUI)
					{
						if (sandCost > 0)
						{
							playerAction_Build.cursorText = StringTranslate.Translate("沙土消耗") + " " + sandCost + " " + StringTranslate.Translate("个沙土") + "\n" + StringTranslate.Translate("改造大小") + playerAction_Build.reformSize + "x" + playerAction_Build.reformSize;
						}
						else if (sandCost == 0)
						{
							playerAction_Build.cursorText = StringTranslate.Translate("改造大小") + playerAction_Build.reformSize + "x" + playerAction_Build.reformSize;
						}
						else
						{
							int sandGain = -sandCost;
							playerAction_Build.cursorText = StringTranslate.Translate("沙土获得") + " " + sandGain + " " + StringTranslate.Translate("个沙土") + "\n" + StringTranslate.Translate("改造大小") + playerAction_Build.reformSize + "x" + playerAction_Build.reformSize;
						}

						if (VFInput._buildConfirm.pressing)
						{
							bool justPressed = false;
							if (VFInput._buildConfirm.onDown)
							{
								justPressed = true;
								playerAction_Build.reformMouseOnDown = true;
							}

							if (playerAction_Build.reformMouseOnDown)
							{
								playerAction_Build.inReformOperation = true;
								if (playerAction_Build.reformChangedPoint.x != playerAction_Build.reformCenterPoint.x || playerAction_Build.reformChangedPoint.y != playerAction_Build.reformCenterPoint.y || playerAction_Build.reformChangedPoint.z != playerAction_Build.reformCenterPoint.z || sizeChanged)
								{
									if (playerAction_Build.handItem.BuildMode == 4 && playerAction_Build.player.package.GetItemCount(playerAction_Build.handItem.ID) + playerAction_Build.player.inhandItemCount >= playerAction_Build.reformPointsCount)
									{
										int remainingSand = playerAction_Build.player.sandCount - sandCost;
										if (remainingSand >= 0)
										{
											playerAction_Build.factory.FlattenTerrainReform(playerAction_Build.reformCenterPoint, reformRadius, playerAction_Build.reformSize, playerAction_Build.veinBuried);
											VFAudio.Create("reform-terrain", null, playerAction_Build.reformCenterPoint);
											playerAction_Build.player.SetSandCount(remainingSand);
											int areaCount = playerAction_Build.reformSize * playerAction_Build.reformSize;
											for (int i = 0; i < areaCount; i++)
											{
												int areaIndex = playerAction_Build.reformIndices[i];
												PlatformSystem platformSystem = playerAction_Build.factory.platformSystem;
												if (areaIndex >= 0)
												{
													int reformType = platformSystem.GetReformType(areaIndex);
													int reformColor = platformSystem.GetReformColor(areaIndex);
													if (reformType != playerAction_Build.reformType || reformColor != playerAction_Build.reformColor)
													{
														playerAction_Build.factory.platformSystem.SetReformType(areaIndex, playerAction_Build.reformType);
														playerAction_Build.factory.platformSystem.SetReformColor(areaIndex, playerAction_Build.reformColor);
													}
												}
											}

											int itemsToTake = playerAction_Build.reformPointsCount;
											if (playerAction_Build.player.inhandItemCount > 0)
											{
												int handUsed = ((playerAction_Build.reformPointsCount < playerAction_Build.player.inhandItemCount) ? playerAction_Build.reformPointsCount : playerAction_Build.player.inhandItemCount);
												playerAction_Build.player.UseHandItems(handUsed);
												itemsToTake -= handUsed;
											}

											int itemId = playerAction_Build.handItem.ID;
											consumeRegister[itemId] += playerAction_Build.reformPointsCount;
											playerAction_Build.player.package.TakeTailItems(ref itemId, ref itemsToTake, takeIfNotEnough: false);
											GameMain.gameScenario.NotifyOnBuild(playerAction_Build.player.planetId, playerAction_Build.handItem.ID);
										}
										else if (justPressed)
										{
											UIRealtimeTip.Popup(StringTranslate.Translate("沙土不足"), true, 0);
										}
									}
									else if (justPressed)
									{
										UIRealtimeTip.Popup(StringTranslate.Translate("物品不足"), true, 1);
									}
								}
							}
							else
							{
								playerAction_Build.inReformOperation = false;
							}

							playerAction_Build.reformChangedPoint = playerAction_Build.reformCenterPoint;
						}
						else
						{
							playerAction_Build.inReformOperation = false;
							playerAction_Build.reformChangedPoint = Vector3.zero;
							playerAction_Build.reformMouseOnDown = false;
						}
					}
				}
			}

			playerAction_Build.ClearBuildPreviews();
		}
		else if (cmd.mode == 1)
		{
			playerAction_Build.waitConfirm = playerAction_Build.cursorValid;
			if (!playerAction_Build.cursorValid)
			{
				playerAction_Build.previewPose.position = Vector3.zero;
				playerAction_Build.previewPose.rotation = Quaternion.identity;
				playerAction_Build.ClearBuildPreviews();
			}
			else
			{
				if (VFInput._tabKey.onDown)
				{
					playerAction_Build.modelOffset++;
				}

				if (VFInput._ignoreGrid)
				{
					if (VFInput._rotate)
					{
						playerAction_Build.yaw += 3f;
						playerAction_Build.yaw = Mathf.Repeat(playerAction_Build.yaw, 360f);
					}

					if (VFInput._counterRotate)
					{
						playerAction_Build.yaw -= 3f;
						playerAction_Build.yaw = Mathf.Repeat(playerAction_Build.yaw, 360f);
					}
				}
				else
				{
					if (VFInput._rotate.onDown)
					{
						playerAction_Build.yaw += 90f;
						playerAction_Build.yaw = Mathf.Repeat(playerAction_Build.yaw, 360f);
						playerAction_Build.yaw = Mathf.Round(playerAction_Build.yaw / 90f) * 90f;
					}

					if (VFInput._counterRotate.onDown)
					{
						playerAction_Build.yaw -= 90f;
						playerAction_Build.yaw = Mathf.Repeat(playerAction_Build.yaw, 360f);
						playerAction_Build.yaw = Mathf.Round(playerAction_Build.yaw / 90f) * 90f;
					}

					if (playerAction_Build.handPrefabDesc.minerType != EMinerType.Vein)
					{
						playerAction_Build.yaw = Mathf.Round(playerAction_Build.yaw / 90f) * 90f;
					}
				}

				playerAction_Build.multiLevelCovering = false;
				if (playerAction_Build.handPrefabDesc.multiLevel && playerAction_Build.GetObjectProtoId(playerAction_Build.castObjId) == playerAction_Build.handItem.ID)
				{
					playerAction_Build.multiLevelCovering = true;
				}

				if (playerAction_Build.multiLevelCovering)
				{
					Pose objectPose = playerAction_Build.GetObjectPose(playerAction_Build.castObjId);
					playerAction_Build.previewPose.position = objectPose.position + objectPose.rotation * playerAction_Build.handPrefabDesc.lapJoint;
					playerAction_Build.previewPose.rotation = playerAction_Build.handPrefabDesc.multiLevelAllowRotate ? Maths.SphericalRotation(playerAction_Build.cursorTarget, playerAction_Build.yaw) : objectPose.rotation;
				}
				else
				{
					Vector3 previewPosition = playerAction_Build.cursorTarget;
					if (playerAction_Build.player.planetData.type == EPlanetType.Gas)
					{
						previewPosition += previewPosition.normalized * playerAction_Build.player.planetData.realRadius * 0.025f;
					}

					playerAction_Build.previewPose.position = previewPosition;
					playerAction_Build.previewPose.rotation = Maths.SphericalRotation(previewPosition, playerAction_Build.yaw);
				}

				if (playerAction_Build.buildPreviews.Count > 1)
				{
					playerAction_Build.ClearBuildPreviews();
				}

				if (playerAction_Build.buildPreviews.Count == 0)
				{
					playerAction_Build.AddBuildPreview(BuildPreview.CreateSingle(playerAction_Build.handItem, playerAction_Build.handPrefabDesc, urgentModel: true));
				}

				BuildPreview singlePreview = playerAction_Build.buildPreviews[0];
				singlePreview.ResetInfos();
				singlePreview.item = playerAction_Build.handItem;
				singlePreview.desc = playerAction_Build.handPrefabDesc;
				singlePreview.recipeId = playerAction_Build.copyRecipeId;
				singlePreview.filterId = playerAction_Build.copyFilterId;
				if (playerAction_Build.multiLevelCovering)
				{
					singlePreview.input = null;
					singlePreview.inputObjId = playerAction_Build.castObjId;
					singlePreview.inputFromSlot = 15;
					singlePreview.inputToSlot = 14;
					singlePreview.inputOffset = 0;
				}
			}
		}
		else if (cmd.mode == 2)
		{
			playerAction_Build.previewPose.position = Vector3.zero;
			playerAction_Build.previewPose.rotation = Quaternion.identity;
			if (VFInput._upArrow.onDown)
			{
				playerAction_Build.altitude++;
			}

			if (VFInput._dnArrow.onDown)
			{
				playerAction_Build.altitude--;
			}

			if (VFInput._zeroKey.onDown)
			{
				playerAction_Build.altitude = 0;
			}

			if (playerAction_Build.altitude > 60)
			{
				playerAction_Build.altitude = 60;
			}
			else if (playerAction_Build.altitude < 0)
			{
				playerAction_Build.altitude = 0;
			}

			if (cmd.stage == 0)
			{
				if (!playerAction_Build.cursorValid)
				{
					playerAction_Build.ClearBuildPreviews();
				}
				else
				{
					playerAction_Build.connGraph.SetPointCount(0);
					playerAction_Build.connGraph.AddPoint(cmd.target, 4u);
					playerAction_Build.showConnGraph = true;
					if (playerAction_Build.buildPreviews.Count > 1)
					{
						playerAction_Build.ClearBuildPreviews();
					}

					if (playerAction_Build.buildPreviews.Count == 0)
					{
						playerAction_Build.AddBuildPreview(BuildPreview.CreateSingle(playerAction_Build.handItem, playerAction_Build.handPrefabDesc, urgentModel: false));
					}

					BuildPreview buildPreview = playerAction_Build.buildPreviews[0];
					buildPreview.ResetInfos();
					buildPreview.isConnNode = true;
					buildPreview.ignoreCollider = true;
					buildPreview.inputObjId = playerAction_Build.castObjId;
					playerAction_Build.buildPreviews[0].lpos = playerAction_Build.cursorTarget;
					bool castIsBelt = playerAction_Build.ObjectIsBelt(playerAction_Build.castObjId);
					if (playerAction_Build.castObjId != 0 && !castIsBelt && playerAction_Build.GetLocalGates(playerAction_Build.castObjId).Length == 0)
					{
						buildPreview.condition = EBuildCondition.NeedGate;
					}

					if (VFInput._buildConfirm.onDown)
					{
						VFInput.UseRtsConfirm();
						playerAction_Build.startObjId = playerAction_Build.castObjId;
						playerAction_Build.startTarget = playerAction_Build.cursorTarget;
						playerAction_Build.snappedPointCount = 0;
						playerAction_Build.keepSectionInfo = true;
						playerAction_Build.controller.cmd.stage = 1;
					}
				}

				playerAction_Build.cursorText = StringTranslate.Translate("选择起始位置");
			}
			else if (cmd.stage == 1)
			{
				playerAction_Build.keepSectionInfo = true;
				if (playerAction_Build.cursorValid)
				{
					playerAction_Build.waitConfirm = true;
					Pose[] startGates = playerAction_Build.GetLocalGates(playerAction_Build.startObjId);
					Pose[] castGates = playerAction_Build.GetLocalGates(playerAction_Build.castObjId);
					Vector3 startPoint = playerAction_Build.startTarget;
					Vector3 endPoint = playerAction_Build.cursorTarget;
					Vector3 dragDirection = playerAction_Build.cursorTarget - playerAction_Build.startTarget;
					bool startIsBelt = playerAction_Build.ObjectIsBelt(playerAction_Build.startObjId);
					int startGateIndex = -1;
					Vector3 startGatePos = Vector3.zero;
					Vector3 startGateOut = Vector3.zero;
					bool castIsBelt = playerAction_Build.ObjectIsBelt(playerAction_Build.castObjId);
					int castGateIndex = -1;
					Vector3 castGatePos = Vector3.zero;
					Vector3 castGateOut = Vector3.zero;
					if (playerAction_Build.startObjId != 0 || playerAction_Build.castObjId != 0)
					{
						if (playerAction_Build.startObjId != playerAction_Build.castObjId)
						{
							if (playerAction_Build.startObjId != 0 && startGates.Length != 0)
							{
								PrefabDesc prefabDesc = playerAction_Build.GetPrefabDesc(playerAction_Build.startObjId);
								Pose objectPose = playerAction_Build.GetObjectPose(playerAction_Build.startObjId);
								bool isVeinMiner = prefabDesc.minerType == EMinerType.Vein;
								bool isStation = prefabDesc.isStation;
								float heightOffset = playerAction_Build.altitude * 1.3333333f + playerAction_Build.factory.planet.realRadius + 0.2f - playerAction_Build.startTarget.magnitude;
								float bestScore = -0.9f;
								for (int i = 0; i < startGates.Length; i++)
								{
									Vector3 gatePos = objectPose.position + objectPose.rotation * startGates[i].position;
									Vector3 gateForward = objectPose.rotation * startGates[i].forward;
									Vector3 gateOut = gatePos + gateForward * (isVeinMiner ? 1.6f : 2f);
									Vector3 gateDirection = (gateOut - objectPose.position).normalized;
									float heightScore = 0.25f - Mathf.Abs((heightOffset - startGates[i].position.y) * 0.25f);
									float score = Vector3.Dot(dragDirection.normalized, gateDirection) + heightScore;
									if (score > bestScore)
									{
										bestScore = score;
										startGateIndex = i;
										startGatePos = gatePos;
										startGateOut = gateOut;
									}
								}

								if (startGateIndex >= 0)
								{
									startPoint = startGateOut;
									if (isVeinMiner)
									{
										startPoint = playerAction_Build.planetAux.Snap(startGateOut, projectToOrbit: true, snapToAxis: false);
									}
									else
									{
										int objType = 0;
										playerAction_Build.snappedPointCount = playerAction_Build.planetAux.SnapLineNonAlloc(startGatePos, startGateOut, ref objType, playerAction_Build.snappedPoints);
										if (playerAction_Build.snappedPointCount >= 2)
										{
											for (int j = 1; j < playerAction_Build.snappedPointCount; j++)
											{
												if ((playerAction_Build.snappedPoints[j] - startGatePos).magnitude >= 0.7f)
												{
													startPoint = playerAction_Build.snappedPoints[j];
													break;
												}
											}
										}
									}

									if (playerAction_Build.startObjId > 0 && isStation)
									{
										beltTipShown = true;
										UIBeltBuildTip beltBuildTip = UIRoot.instance.uiGame.beltBuildTip;
										UIRoot.instance.uiGame.OpenBeltBuildTip();
										beltBuildTip.SetOutputEntity(playerAction_Build.startObjId, startGateIndex);
										beltBuildTip.position = startGateOut;
										beltBuildTip.SetFilterToEntity();
									}
								}
							}

							if (playerAction_Build.castObjId != 0 && castGates.Length != 0)
							{
								Pose objectPose = playerAction_Build.GetObjectPose(playerAction_Build.castObjId);
								float heightOffset = playerAction_Build.altitude * 1.3333333f + playerAction_Build.factory.planet.realRadius + 0.2f - playerAction_Build.cursorTarget.magnitude;
								float bestScore = 0f;
								for (int k = 0; k < castGates.Length; k++)
								{
									Vector3 gatePos = objectPose.position + objectPose.rotation * castGates[k].position;
									Vector3 gateForward = objectPose.rotation * castGates[k].forward;
									Vector3 gateOut = gatePos + gateForward * 2f;
									Vector3 gateDirection = (gateOut - objectPose.position).normalized;
									float heightScore = 0.25f - Mathf.Abs((heightOffset - castGates[k].position.y) * 0.25f);
									float score = Vector3.Dot(-dragDirection.normalized, gateDirection) + heightScore;
									if (score > bestScore)
									{
										bestScore = score;
										castGateIndex = k;
										castGatePos = gatePos;
										castGateOut = gateOut;
									}
								}

								if (castGateIndex >= 0)
								{
									endPoint = castGateOut;
									int objType = 0;
									playerAction_Build.snappedPointCount = playerAction_Build.planetAux.SnapLineNonAlloc(castGatePos, castGateOut, ref objType, playerAction_Build.snappedPoints);
									if (playerAction_Build.snappedPointCount >= 2)
									{
										for (int l = 1; l < playerAction_Build.snappedPointCount; l++)
										{
											if ((playerAction_Build.snappedPoints[l] - castGatePos).magnitude >= 0.7f)
											{
												endPoint = playerAction_Build.snappedPoints[l];
												break;
											}
										}
									}
								}
							}
						}
					}

					if (VFInput._switchBeltsPath.onDown || VFInput._counterRotate.onDown)
					{
						if (playerAction_Build.beltMovePath == 1)
						{
							playerAction_Build.beltMovePath = 2;
						}
						else if (playerAction_Build.beltMovePath == 2)
						{
							playerAction_Build.beltMovePath = 1;
						}
						else
						{
							playerAction_Build.beltMovePath = 1;
						}
					}

					int pathType = playerAction_Build.beltMovePath;
					playerAction_Build.snappedPointCount = playerAction_Build.planetAux.SnapLineNonAlloc(startPoint, endPoint, ref pathType, playerAction_Build.snappedPoints);
					playerAction_Build.beltMovePathTime += 0.01f;
					if (playerAction_Build.beltMovePathTime > 0.6f)
					{
						if (pathType != playerAction_Build.beltMovePath)
						{
							playerAction_Build.beltMovePath = pathType;
							playerAction_Build.beltMovePathTime = 0f;
						}
					}
					else
					{
						playerAction_Build.groundTestMovement = Vector3.zero;
					}

					bool startConnOccupied = false;
					bool castConnOccupied = false;
					if (startGateIndex >= 0)
					{
						Array.Copy(playerAction_Build.snappedPoints, 0, playerAction_Build.snappedPoints, 1, playerAction_Build.snappedPointCount);
						playerAction_Build.snappedPoints[0] = startGatePos;
						playerAction_Build.snappedPointCount++;
						playerAction_Build.factory.ReadObjectConn(playerAction_Build.startObjId, startGateIndex, out var _, out var otherObjId, out var _);
						if (otherObjId != 0)
						{
							startConnOccupied = true;
						}
					}

					if (castGateIndex >= 0)
					{
						playerAction_Build.snappedPoints[playerAction_Build.snappedPointCount] = castGatePos;
						playerAction_Build.snappedPointCount++;
						playerAction_Build.factory.ReadObjectConn(playerAction_Build.castObjId, castGateIndex, out var _, out var otherObjId, out var _);
						if (otherObjId != 0)
						{
							castConnOccupied = true;
						}
					}

					for (int m = 0; m < playerAction_Build.snappedPointCount; m++)
					{
						if (m < playerAction_Build.buildPreviews.Count)
						{
							if (!VFInput.control)
							{
								playerAction_Build.buildPreviews[m].lpos = playerAction_Build.snappedPoints[m];
							}

							playerAction_Build.buildPreviews[m].needModel = false;
							playerAction_Build.buildPreviews[m].isConnNode = true;
							playerAction_Build.buildPreviews[m].ResetInfos();
						}
						else
						{
							BuildPreview newPreview = BuildPreview.CreateSingle(playerAction_Build.handItem, playerAction_Build.handPrefabDesc, urgentModel: false);
							if (!VFInput.control)
							{
								newPreview.lpos = playerAction_Build.snappedPoints[m];
							}
							else
							{
								newPreview.lpos = playerAction_Build.cursorTarget;
							}

							newPreview.isConnNode = true;
							playerAction_Build.AddBuildPreview(newPreview);
						}
					}

					while (playerAction_Build.buildPreviews.Count > playerAction_Build.snappedPointCount)
					{
						playerAction_Build.RemoveBuildPreview(playerAction_Build.buildPreviews.Count - 1);
					}

					Assert.True(playerAction_Build.buildPreviews.Count == playerAction_Build.snappedPointCount);
					for (int n = 0; n < playerAction_Build.buildPreviews.Count - 1; n++)
					{
						playerAction_Build.buildPreviews[n].output = playerAction_Build.buildPreviews[n + 1];
						playerAction_Build.buildPreviews[n].outputObjId = 0;
						playerAction_Build.buildPreviews[n].outputFromSlot = 0;
						playerAction_Build.buildPreviews[n].outputToSlot = 1;
						playerAction_Build.buildPreviews[n].outputOffset = 0;
					}

					if (playerAction_Build.buildPreviews.Count > 0)
					{
						int lastIndex = playerAction_Build.buildPreviews.Count - 1;
						if (playerAction_Build.startObjId != 0 && startGateIndex >= 0)
						{
							playerAction_Build.buildPreviews[0].input = null;
							playerAction_Build.buildPreviews[0].inputObjId = playerAction_Build.startObjId;
							playerAction_Build.buildPreviews[0].inputFromSlot = startGateIndex;
							playerAction_Build.buildPreviews[0].inputToSlot = 1;
							playerAction_Build.buildPreviews[0].inputOffset = 0;
							playerAction_Build.buildPreviews[0].ignoreCollider = true;
							if (playerAction_Build.buildPreviews.Count < 2)
							{
								playerAction_Build.buildPreviews[0].condition = EBuildCondition.NeedConn;
							}

							bool startIsSplitter = playerAction_Build.ObjectIsSplitter(playerAction_Build.startObjId);
							if (playerAction_Build.buildPreviews.Count >= 2)
							{
								playerAction_Build.buildPreviews[1].ignoreCollider = true;
								Pose startPose = playerAction_Build.GetObjectPose(playerAction_Build.startObjId);
								Vector3 segment = playerAction_Build.buildPreviews[1].lpos - playerAction_Build.buildPreviews[0].lpos;
								Vector3 gateForward = startPose.rotation * startGates[startGateIndex].forward;
								float maxAngle = (startIsSplitter ? 10.8f : 45f);
								if (Vector3.Angle(segment, gateForward) > maxAngle)
								{
									playerAction_Build.buildPreviews[1].condition = EBuildCondition.BadDirection;
								}
							}

							if (playerAction_Build.buildPreviews.Count >= 3)
							{
								Pose startPose = playerAction_Build.GetObjectPose(playerAction_Build.startObjId);
								Vector3 segment = playerAction_Build.buildPreviews[2].lpos - playerAction_Build.buildPreviews[1].lpos;
								Vector3 gateForward = startPose.rotation * startGates[startGateIndex].forward;
								if (Vector3.Angle(segment, gateForward) > 80f)
								{
									playerAction_Build.buildPreviews[2].condition = EBuildCondition.BadDirection;
								}
							}

							if (startConnOccupied)
							{
								playerAction_Build.buildPreviews[0].condition = EBuildCondition.ConflictingConn;
								if (playerAction_Build.buildPreviews.Count >= 2)
								{
									playerAction_Build.buildPreviews[1].condition = EBuildCondition.ConflictingConn;
								}
							}
						}

						if (playerAction_Build.castObjId != 0 && castGateIndex >= 0)
						{
							playerAction_Build.buildPreviews[lastIndex].output = null;
							playerAction_Build.buildPreviews[lastIndex].outputObjId = playerAction_Build.castObjId;
							playerAction_Build.buildPreviews[lastIndex].outputFromSlot = 0;
							playerAction_Build.buildPreviews[lastIndex].outputToSlot = castGateIndex;
							playerAction_Build.buildPreviews[lastIndex].outputOffset = 0;
							playerAction_Build.buildPreviews[lastIndex].ignoreCollider = true;
							if (playerAction_Build.buildPreviews.Count < 2)
							{
								playerAction_Build.buildPreviews[lastIndex].condition = EBuildCondition.NeedConn;
							}

							if (playerAction_Build.buildPreviews.Count >= 2)
							{
								playerAction_Build.buildPreviews[lastIndex - 1].ignoreCollider = true;
								Pose castPose = playerAction_Build.GetObjectPose(playerAction_Build.castObjId);
								Vector3 segment = playerAction_Build.buildPreviews[lastIndex - 1].lpos - playerAction_Build.buildPreviews[lastIndex].lpos;
								Vector3 gateForward = castPose.rotation * castGates[castGateIndex].forward;
								if (Vector3.Angle(segment, gateForward) > 10.8f)
								{
									playerAction_Build.buildPreviews[lastIndex - 1].condition = EBuildCondition.BadDirection;
								}
							}

							if (playerAction_Build.buildPreviews.Count >= 3)
							{
								Pose castPose = playerAction_Build.GetObjectPose(playerAction_Build.castObjId);
								Vector3 segment = playerAction_Build.buildPreviews[lastIndex - 2].lpos - playerAction_Build.buildPreviews[lastIndex - 1].lpos;
								Vector3 gateForward = castPose.rotation * castGates[castGateIndex].forward;
								if (Vector3.Angle(segment, gateForward) > 80f)
								{
									playerAction_Build.buildPreviews[lastIndex - 2].condition = EBuildCondition.BadDirection;
								}
							}

							if (castConnOccupied)
							{
								playerAction_Build.buildPreviews[lastIndex].condition = EBuildCondition.ConflictingConn;
								if (playerAction_Build.buildPreviews.Count >= 2)
								{
									playerAction_Build.buildPreviews[lastIndex - 1].condition = EBuildCondition.ConflictingConn;
								}
							}
						}

						if (startIsBelt)
						{
							int startProtoId = playerAction_Build.GetObjectProtoId(playerAction_Build.startObjId);
							playerAction_Build.buildPreviews[0].coverObjId = playerAction_Build.startObjId;
							playerAction_Build.buildPreviews[0].ignoreCollider = true;
							playerAction_Build.buildPreviews[0].willCover = startProtoId != playerAction_Build.buildPreviews[0].item.ID;
						}

						if (castIsBelt)
						{
							int castProtoId = playerAction_Build.GetObjectProtoId(playerAction_Build.castObjId);
							playerAction_Build.buildPreviews[lastIndex].coverObjId = playerAction_Build.castObjId;
							playerAction_Build.buildPreviews[lastIndex].ignoreCollider = true;
							playerAction_Build.buildPreviews[lastIndex].willCover = castProtoId != playerAction_Build.buildPreviews[lastIndex].item.ID;
							if (playerAction_Build.buildPreviews.Count > 1)
							{
								if (playerAction_Build.castObjId > 0)
								{
									Array.Copy(playerAction_Build.factory.entityConnPool, playerAction_Build.castObjId * 16, playerAction_Build.tmp_conn, 0, 16);
								}
								else
								{
									Array.Copy(playerAction_Build.factory.prebuildConnPool, -playerAction_Build.castObjId * 16, playerAction_Build.tmp_conn, 0, 16);
								}

								if (playerAction_Build.tmp_conn[1] == 0)
								{
									playerAction_Build.buildPreviews[lastIndex - 1].outputToSlot = 1;
								}
								else if (playerAction_Build.tmp_conn[2] == 0)
								{
									playerAction_Build.buildPreviews[lastIndex - 1].outputToSlot = 2;
								}
								else if (playerAction_Build.tmp_conn[3] == 0)
								{
									playerAction_Build.buildPreviews[lastIndex - 1].outputToSlot = 3;
								}
								else
								{
									playerAction_Build.buildPreviews[lastIndex - 1].outputToSlot = 14;
								}
							}
						}

						if (startIsBelt && castIsBelt && playerAction_Build.buildPreviews.Count <= 2)
						{
							playerAction_Build.buildPreviews[0].willCover = true;
							playerAction_Build.buildPreviews[lastIndex].willCover = true;
						}

						if (playerAction_Build.castObjId != 0 && !castIsBelt && playerAction_Build.GetLocalGates(playerAction_Build.castObjId).Length == 0)
						{
							playerAction_Build.buildPreviews[lastIndex].condition = EBuildCondition.NeedOtherGate;
							if (playerAction_Build.buildPreviews.Count > 1)
							{
								playerAction_Build.buildPreviews[lastIndex - 1].condition = EBuildCondition.NeedOtherGate;
							}

							if (playerAction_Build.buildPreviews.Count > 2)
							{
								playerAction_Build.buildPreviews[lastIndex - 2].condition = EBuildCondition.NeedOtherGate;
							}
						}
					}
				}
			}
		}
		else if (cmd.mode == 3)
		{
			playerAction_Build.previewPose.position = Vector3.zero;
			playerAction_Build.previewPose.rotation = Quaternion.identity;
			if (cmd.stage == 0)
			{
				if (!VFInput.onGUI)
				{
					UICursor.SetCursor(ECursor.Unfold);
				}

				playerAction_Build.cursorText = StringTranslate.Translate("选择起始物体");
				playerAction_Build.ClearBuildPreviews();
				if (playerAction_Build.cursorValid)
				{
					Pose[] inserts = playerAction_Build.GetLocalInserts(playerAction_Build.castObjId);
					bool castIsBelt = playerAction_Build.ObjectIsBelt(playerAction_Build.castObjId);
					if (castIsBelt)
					{
						inserts = playerAction_Build.belt_slots;
					}

					if (inserts.Length != 0)
					{
						if (VFInput._buildConfirm.onDown)
						{
							VFInput.UseRtsConfirm();
							playerAction_Build.startObjId = playerAction_Build.castObjId;
							playerAction_Build.startTarget = playerAction_Build.cursorTarget;
							playerAction_Build.keepSectionInfo = true;
							playerAction_Build.controller.cmd.stage = 1;
							VFAudio.Create("build-start", null, playerAction_Build.castObjPos);
						}

						if (!castIsBelt)
						{
							playerAction_Build.cursorText = StringTranslate.Translate("选择起始物体");
						}
						else
						{
							playerAction_Build.cursorText = string.Empty;
						}
					}
					else
					{
						playerAction_Build.cursorText = StringTranslate.Translate("物体出入货物");
						playerAction_Build.cursorWarning = true;
					}
				}
				else if (playerAction_Build.castObjId < 0)
				{
					playerAction_Build.cursorText = StringTranslate.Translate("已建成物体");
					playerAction_Build.cursorWarning = true;
				}
			}
			else if (cmd.stage == 1)
			{
				if (!VFInput.onGUI)
				{
					UICursor.SetCursor(ECursor.Refract);
				}

				playerAction_Build.keepSectionInfo = true;
				if (playerAction_Build.buildPreviews.Count > 1)
				{
					playerAction_Build.ClearBuildPreviews();
				}

				if (playerAction_Build.buildPreviews.Count == 0)
				{
					playerAction_Build.AddBuildPreview(BuildPreview.CreateSingle(playerAction_Build.handItem, playerAction_Build.handPrefabDesc, urgentModel: true));
				}

				BuildPreview inserterPreview = playerAction_Build.buildPreviews[0];
				inserterPreview.ResetInfos();
				inserterPreview.lpos = Vector3.zero;
				inserterPreview.lrot = Quaternion.identity;
				inserterPreview.lpos2 = Vector3.zero;
				inserterPreview.lrot2 = Quaternion.identity;
				if (playerAction_Build.cursorValid && playerAction_Build.startObjId != playerAction_Build.castObjId && playerAction_Build.startObjId > 0 && playerAction_Build.castObjId > 0)
				{
					CargoTraffic cargoTraffic = playerAction_Build.factory.cargoTraffic;
					EntityData[] entityPool = playerAction_Build.factory.entityPool;
					BeltComponent[] beltPool = cargoTraffic.beltPool;
					playerAction_Build.posePairs.Clear();
					playerAction_Build.startSlots.Clear();
					playerAction_Build.endSlots.Clear();
					Pose startObjPose = playerAction_Build.GetObjectPose(playerAction_Build.startObjId);
					bool startIsBelt = playerAction_Build.ObjectIsBelt(playerAction_Build.startObjId);
					Pose[] startInserts = playerAction_Build.GetLocalInserts(playerAction_Build.startObjId);
					int endObjId = playerAction_Build.castObjId;
					Pose endObjPose = playerAction_Build.GetObjectPose(endObjId);
					bool endIsBelt = playerAction_Build.ObjectIsBelt(endObjId);
					Pose[] endInserts = playerAction_Build.GetLocalInserts(endObjId);
					if (startIsBelt)
					{
						BeltComponent startBeltComponent = beltPool[entityPool[playerAction_Build.startObjId].beltId];
						CargoPath startCargoPath = cargoTraffic.GetCargoPath(startBeltComponent.segPathId);
						int pivot = startBeltComponent.segIndex + startBeltComponent.segPivotOffset;
						for (int beltIndex = 0; startCargoPath != null && beltIndex < startCargoPath.belts.Count; beltIndex++)
						{
							int entityId = beltPool[startCargoPath.belts[beltIndex]].entityId;
							if (entityId <= 0)
							{
								continue;
							}

							int distance = beltPool[startCargoPath.belts[beltIndex]].segIndex + beltPool[startCargoPath.belts[beltIndex]].segPivotOffset - pivot;
							if (distance < 0)
							{
								distance = -distance;
							}

							if (distance >= 42)
							{
								continue;
							}

							foreach (Pose beltSlot in playerAction_Build.belt_slots)
							{
								PlayerAction_Build.SlotPoint slotPoint = default(PlayerAction_Build.SlotPoint);
								slotPoint.objId = entityId;
								slotPoint.pose = beltSlot.GetTransformedBy(new Pose(entityPool[entityId].pos, entityPool[entityId].rot));
								slotPoint.slotIdx = -1;
								playerAction_Build.startSlots.Add(slotPoint);
							}
						}
					}

					for (int slotIndex = 0; slotIndex < startInserts.Length; slotIndex++)
					{
						PlayerAction_Build.SlotPoint slotPoint = default(PlayerAction_Build.SlotPoint);
						slotPoint.objId = playerAction_Build.startObjId;
						slotPoint.pose = startInserts[slotIndex].GetTransformedBy(startObjPose);
						slotPoint.slotIdx = slotIndex;
						playerAction_Build.startSlots.Add(slotPoint);
					}

					if (endIsBelt)
					{
						BeltComponent endBeltComponent = beltPool[entityPool[endObjId].beltId];
						CargoPath endCargoPath = cargoTraffic.GetCargoPath(endBeltComponent.segPathId);
						int pivot = endBeltComponent.segIndex + endBeltComponent.segPivotOffset;
						for (int beltIndex = 0; endCargoPath != null && beltIndex < endCargoPath.belts.Count; beltIndex++)
						{
							int entityId = beltPool[endCargoPath.belts[beltIndex]].entityId;
							if (entityId <= 0)
							{
								continue;
							}

							int distance = beltPool[endCargoPath.belts[beltIndex]].segIndex + beltPool[endCargoPath.belts[beltIndex]].segPivotOffset - pivot;
							if (distance < 0)
							{
								distance = -distance;
							}

							if (distance >= 42)
							{
								continue;
							}

							foreach (Pose beltSlot in playerAction_Build.belt_slots)
							{
								PlayerAction_Build.SlotPoint slotPoint = default(PlayerAction_Build.SlotPoint);
								slotPoint.objId = entityId;
								slotPoint.pose = beltSlot.GetTransformedBy(new Pose(entityPool[entityId].pos, entityPool[entityId].rot));
								slotPoint.slotIdx = -1;
								playerAction_Build.endSlots.Add(slotPoint);
							}
						}
					}

					for (int slotIndex = 0; slotIndex < endInserts.Length; slotIndex++)
					{
						PlayerAction_Build.SlotPoint slotPoint = default(PlayerAction_Build.SlotPoint);
						slotPoint.objId = endObjId;
						slotPoint.pose = endInserts[slotIndex].GetTransformedBy(endObjPose);
						slotPoint.slotIdx = slotIndex;
						playerAction_Build.endSlots.Add(slotPoint);
					}

					for (int i = 1; i < playerAction_Build.startSlots.Count; i++)
					{
						bool duplicate = false;
						for (int j = 0; j < i; j++)
						{
							if (playerAction_Build.startSlots[i].objId == playerAction_Build.startSlots[j].objId && playerAction_Build.startSlots[i].slotIdx == playerAction_Build.startSlots[j].slotIdx)
							{
								duplicate = true;
								break;
							}
						}

						if (duplicate)
						{
							playerAction_Build.startSlots.RemoveAt(i);
							i--;
						}
					}

					for (int i = 1; i < playerAction_Build.endSlots.Count; i++)
					{
						bool duplicate = false;
						for (int j = 0; j < i; j++)
						{
							if (playerAction_Build.endSlots[i].objId == playerAction_Build.endSlots[j].objId && playerAction_Build.endSlots[i].slotIdx == playerAction_Build.endSlots[j].slotIdx)
							{
								duplicate = true;
								break;
							}
						}

						if (duplicate)
						{
							playerAction_Build.endSlots.RemoveAt(i);
							i--;
						}
					}

					bool hasBentPair = false;
					PlayerAction_Build.PosePair bestBentPair = default(PlayerAction_Build.PosePair);
					float minBias = 180f;
					for (int startIndex = 0; startIndex < playerAction_Build.startSlots.Count; startIndex++)
					{
						for (int endIndex = 0; endIndex < playerAction_Build.endSlots.Count; endIndex++)
						{
							PlayerAction_Build.PosePair pair = default(PlayerAction_Build.PosePair);
							pair.valid = true;
							pair.startObjId = playerAction_Build.startSlots[startIndex].objId;
							pair.startSlot = playerAction_Build.startSlots[startIndex].slotIdx;
							pair.startPose = playerAction_Build.startSlots[startIndex].pose;
							pair.startOffset = 0;
							pair.endObjId = playerAction_Build.endSlots[endIndex].objId;
							pair.endSlot = playerAction_Build.endSlots[endIndex].slotIdx;
							pair.endPose = playerAction_Build.endSlots[endIndex].pose;
							pair.endOffset = 0;
							pair.bias = 0f;
							bool pairStartIsBelt = playerAction_Build.ObjectIsBelt(pair.startObjId);
							bool pairEndIsBelt = playerAction_Build.ObjectIsBelt(pair.endObjId);
							Vector3 toStart = pair.startPose.position - pair.endPose.position;
							Vector3 toEnd = -toStart;
							if (pairStartIsBelt)
							{
								Quaternion candidate = pair.startPose.rotation * Quaternion.Euler(0f, 90f, 0f);
								Vector3 candidateForward = candidate.Forward();
								if (Vector3.Angle(toEnd, candidateForward) < 40f)
								{
									pair.startPose.rotation = candidate;
								}

								candidate = pair.startPose.rotation * Quaternion.Euler(0f, 180f, 0f);
								candidateForward = candidate.Forward();
								if (Vector3.Angle(toEnd, candidateForward) < 40f)
								{
									pair.startPose.rotation = candidate;
								}

								candidate = pair.startPose.rotation * Quaternion.Euler(0f, -90f, 0f);
								candidateForward = candidate.Forward();
								if (Vector3.Angle(toEnd, candidateForward) < 40f)
								{
									pair.startPose.rotation = candidate;
								}
							}

							if (pairEndIsBelt)
							{
								Quaternion candidate = pair.endPose.rotation * Quaternion.Euler(0f, 90f, 0f);
								Vector3 candidateForward = candidate.Forward();
								if (Vector3.Angle(toStart, candidateForward) < 40f)
								{
									pair.endPose.rotation = candidate;
								}

								candidate = pair.endPose.rotation * Quaternion.Euler(0f, 180f, 0f);
								candidateForward = candidate.Forward();
								if (Vector3.Angle(toStart, candidateForward) < 40f)
								{
									pair.endPose.rotation = candidate;
								}

								candidate = pair.endPose.rotation * Quaternion.Euler(0f, -90f, 0f);
								candidateForward = candidate.Forward();
								if (Vector3.Angle(toStart, candidateForward) < 40f)
								{
									pair.endPose.rotation = candidate;
								}
							}

							float angle = Mathf.Max(Vector3.Angle(toStart, pair.endPose.forward), Vector3.Angle(toEnd, pair.startPose.forward));
							float facingAngle = 180f - Vector3.Angle(pair.startPose.forward, pair.endPose.forward);
							if (pairStartIsBelt && !pairEndIsBelt)
							{
								Vector3 endObjPosition = playerAction_Build.GetObjectPose(pair.endObjId).position;
								if (Vector3.Angle(pair.endPose.forward, pair.startPose.position - endObjPosition) > 80f)
								{
									continue;
								}
							}
							else if (pairEndIsBelt && !startIsBelt)
							{
								Vector3 startObjPosition = playerAction_Build.GetObjectPose(pair.startObjId).position;
								if (Vector3.Angle(pair.startPose.forward, pair.endPose.position - startObjPosition) > 80f)
								{
									continue;
								}
							}

							if (pairStartIsBelt | pairEndIsBelt)
							{
								angle = Mathf.Abs(Mathf.Repeat(angle + 45f, 90f) - 45f);
								facingAngle = Mathf.Abs(Mathf.Repeat(facingAngle + 45f, 90f) - 45f);
							}

							if (facingAngle > angle)
							{
								angle = facingAngle;
							}

							if (angle < minBias)
							{
								pair.bias = angle;
								minBias = angle;
								bestBentPair = pair;
							}

							if (!(angle < 40f))
							{
								hasBentPair = true;
								continue;
							}

							if (pairStartIsBelt && pairEndIsBelt)
							{
								bool found = false;
								int endBeltId = playerAction_Build.factory.entityPool[pair.endObjId].beltId;
								Assert.Positive(endBeltId);
								BeltComponent endBelt = cargoTraffic.beltPool[endBeltId];
								Assert.Positive(endBelt.segPathId);
								CargoPath endBeltPath = cargoTraffic.GetCargoPath(endBelt.segPathId);
								Assert.NotNull(endBeltPath);
								int endRangeBegin = endBelt.segIndex - 5;
								int endRangeEnd = endBelt.segIndex + endBelt.segLength + 5;
								int endPivot = endBelt.segIndex + endBelt.segPivotOffset;
								if (endRangeBegin < 4)
								{
									endRangeBegin = 4;
								}

								if (endRangeBegin > endBeltPath.pathLength - 5 - 1)
								{
									endRangeBegin = endBeltPath.pathLength - 5 - 1;
								}

								if (endRangeEnd < 4)
								{
									endRangeEnd = 4;
								}

								if (endRangeEnd > endBeltPath.pathLength - 5 - 1)
								{
									endRangeEnd = endBeltPath.pathLength - 5 - 1;
								}

								if (endPivot < 4)
								{
									endPivot = 4;
								}

								if (endPivot > endBeltPath.pathLength - 5 - 1)
								{
									endPivot = endBeltPath.pathLength - 5 - 1;
								}

								for (int index = endRangeBegin; index < endRangeEnd; index++)
								{
									float projection = Vector3.Dot(toEnd, pair.startPose.forward);
									Vector3 p0 = endBeltPath.pointPos[index];
									Vector3 p1 = endBeltPath.pointPos[index + 1];
									Vector3 point = pair.startPose.position + pair.startPose.forward * projection;
									float t = Kit.ClosestPoint2Straight(p0, p1, point);
									if (!(t >= 0f) || !(t <= 1f))
									{
										continue;
									}

									pair.endPose.position = p0 + (p1 - p0) * t;
									pair.endPose.position = pair.endPose.position - pair.endPose.position.normalized * 0.15f;
									pair.endPose.rotation = Quaternion.Slerp(endBeltPath.pointRot[index], endBeltPath.pointRot[index + 1], t);
									Quaternion candidate = pair.endPose.rotation * Quaternion.Euler(0f, 90f, 0f);
									Vector3 candidateForward = candidate.Forward();
									if (Vector3.Angle(toStart, candidateForward) < 40f)
									{
										pair.endPose.rotation = candidate;
									}

									candidate = pair.endPose.rotation * Quaternion.Euler(0f, 180f, 0f);
									candidateForward = candidate.Forward();
									if (Vector3.Angle(toStart, candidateForward) < 40f)
									{
										pair.endPose.rotation = candidate;
									}

									candidate = pair.endPose.rotation * Quaternion.Euler(0f, -90f, 0f);
									candidateForward = candidate.Forward();
									if (Vector3.Angle(toStart, candidateForward) < 40f)
									{
										pair.endPose.rotation = candidate;
									}

									toStart = pair.startPose.position - pair.endPose.position;
									toEnd = -toStart;
									angle = Mathf.Max(Vector3.Angle(toStart, pair.endPose.forward), Vector3.Angle(toEnd, pair.startPose.forward));
									facingAngle = 180f - Vector3.Angle(pair.startPose.forward, pair.endPose.forward);
									if (facingAngle > angle)
									{
										angle = facingAngle;
									}

									if (angle < minBias)
									{
										pair.bias = angle;
										minBias = angle;
										bestBentPair = pair;
									}

									if (!(angle < 11f))
									{
										continue;
									}

									pair.bias = angle;
									pair.endOffset = index - endPivot;
									playerAction_Build.posePairs.Add(pair);
									found = true;
									break;
								}

								int startBeltId = playerAction_Build.factory.entityPool[pair.startObjId].beltId;
								Assert.Positive(startBeltId);
								BeltComponent startBelt = cargoTraffic.beltPool[startBeltId];
								Assert.Positive(startBelt.segPathId);
								CargoPath startBeltPath = cargoTraffic.GetCargoPath(startBelt.segPathId);
								Assert.NotNull(startBeltPath);
								int startRangeBegin = startBelt.segIndex - 5;
								int startRangeEnd = startBelt.segIndex + startBelt.segLength + 5;
								int startPivot = startBelt.segIndex + startBelt.segPivotOffset;
								if (startRangeBegin < 4)
								{
									startRangeBegin = 4;
								}

								if (startRangeBegin > startBeltPath.pathLength - 5 - 1)
								{
									startRangeBegin = startBeltPath.pathLength - 5 - 1;
								}

								if (startRangeEnd < 4)
								{
									startRangeEnd = 4;
								}

								if (startRangeEnd > startBeltPath.pathLength - 5 - 1)
								{
									startRangeEnd = startBeltPath.pathLength - 5 - 1;
								}

								if (startPivot < 4)
								{
									startPivot = 4;
								}

								if (startPivot > startBeltPath.pathLength - 5 - 1)
								{
									startPivot = startBeltPath.pathLength - 5 - 1;
								}

								for (int index = startRangeBegin; index < startRangeEnd; index++)
								{
									float projection = Vector3.Dot(toStart, pair.endPose.forward);
									Vector3 p0 = startBeltPath.pointPos[index];
									Vector3 p1 = startBeltPath.pointPos[index + 1];
									Vector3 point = pair.endPose.position + pair.endPose.forward * projection;
									float t = Kit.ClosestPoint2Straight(p0, p1, point);
									if (!(t >= 0f) || !(t <= 1f))
									{
										continue;
									}

									pair.startPose.position = p0 + (p1 - p0) * t;
									pair.startPose.position = pair.startPose.position - pair.startPose.position.normalized * 0.15f;
									pair.startPose.rotation = Quaternion.Slerp(startBeltPath.pointRot[index], startBeltPath.pointRot[index + 1], t);
									Quaternion candidate = pair.startPose.rotation * Quaternion.Euler(0f, 90f, 0f);
									Vector3 candidateForward = candidate.Forward();
									if (Vector3.Angle(toEnd, candidateForward) < 40f)
									{
										pair.startPose.rotation = candidate;
									}

									candidate = pair.startPose.rotation * Quaternion.Euler(0f, 180f, 0f);
									candidateForward = candidate.Forward();
									if (Vector3.Angle(toEnd, candidateForward) < 40f)
									{
										pair.startPose.rotation = candidate;
									}

									candidate = pair.startPose.rotation * Quaternion.Euler(0f, -90f, 0f);
									candidateForward = candidate.Forward();
									if (Vector3.Angle(toEnd, candidateForward) < 40f)
									{
										pair.startPose.rotation = candidate;
									}

									toStart = pair.startPose.position - pair.endPose.position;
									toEnd = -toStart;
									angle = Mathf.Max(Vector3.Angle(toStart, pair.endPose.forward), Vector3.Angle(toEnd, pair.startPose.forward));
									facingAngle = 180f - Vector3.Angle(pair.startPose.forward, pair.endPose.forward);
									if (facingAngle > angle)
									{
										angle = facingAngle;
									}

									if (angle < minBias)
									{
										pair.bias = angle;
										minBias = angle;
										bestBentPair = pair;
									}

									if (!(angle < 11f))
									{
										continue;
									}

									pair.bias = angle;
									pair.startOffset = index - startPivot;
									playerAction_Build.posePairs.Add(pair);
									found = true;
									break;
								}

								if (!found)
								{
									toStart = pair.startPose.position - pair.endPose.position;
									toEnd = -toStart;
									angle = Mathf.Max(Vector3.Angle(toStart, pair.endPose.forward), Vector3.Angle(toEnd, pair.startPose.forward));
									facingAngle = 180f - Vector3.Angle(pair.startPose.forward, pair.endPose.forward);
									if (facingAngle > angle)
									{
										angle = facingAngle;
									}

									if (angle < 11f)
									{
										pair.bias = angle;
										playerAction_Build.posePairs.Add(pair);
									}
								}
							}
							else if (pairEndIsBelt)
							{
								int beltId = playerAction_Build.factory.entityPool[pair.endObjId].beltId;
								Assert.Positive(beltId);
								BeltComponent belt = cargoTraffic.beltPool[beltId];
								Assert.Positive(belt.segPathId);
								CargoPath beltPath = cargoTraffic.GetCargoPath(belt.segPathId);
								Assert.NotNull(beltPath);
								int rangeBegin = belt.segIndex - 5;
								int rangeEnd = belt.segIndex + belt.segLength + 5;
								int pivot = belt.segIndex + belt.segPivotOffset;
								if (rangeBegin < 4)
								{
									rangeBegin = 4;
								}

								if (rangeBegin > beltPath.pathLength - 5 - 1)
								{
									rangeBegin = beltPath.pathLength - 5 - 1;
								}

								if (rangeEnd < 4)
								{
									rangeEnd = 4;
								}

								if (rangeEnd > beltPath.pathLength - 5 - 1)
								{
									rangeEnd = beltPath.pathLength - 5 - 1;
								}

								if (pivot < 4)
								{
									pivot = 4;
								}

								if (pivot > beltPath.pathLength - 5 - 1)
								{
									pivot = beltPath.pathLength - 5 - 1;
								}

								bool found = false;
								for (int index = rangeBegin; index < rangeEnd; index++)
								{
									float projection = Vector3.Dot(toEnd, pair.startPose.forward);
									Vector3 p0 = beltPath.pointPos[index];
									Vector3 p1 = beltPath.pointPos[index + 1];
									Vector3 point = pair.startPose.position + pair.startPose.forward * projection;
									float t = Kit.ClosestPoint2Straight(p0, p1, point);
									if (!(t >= 0f) || !(t <= 1f))
									{
										continue;
									}

									pair.endPose.position = p0 + (p1 - p0) * t;
									pair.endPose.position = pair.endPose.position - pair.endPose.position.normalized * 0.15f;
									pair.endPose.rotation = Quaternion.Slerp(beltPath.pointRot[index], beltPath.pointRot[index + 1], t);
									Quaternion candidate = pair.endPose.rotation * Quaternion.Euler(0f, 90f, 0f);
									Vector3 candidateForward = candidate.Forward();
									if (Vector3.Angle(toStart, candidateForward) < 40f)
									{
										pair.endPose.rotation = candidate;
									}

									candidate = pair.endPose.rotation * Quaternion.Euler(0f, 180f, 0f);
									candidateForward = candidate.Forward();
									if (Vector3.Angle(toStart, candidateForward) < 40f)
									{
										pair.endPose.rotation = candidate;
									}

									candidate = pair.endPose.rotation * Quaternion.Euler(0f, -90f, 0f);
									candidateForward = candidate.Forward();
									if (Vector3.Angle(toStart, candidateForward) < 40f)
									{
										pair.endPose.rotation = candidate;
									}

									toStart = pair.startPose.position - pair.endPose.position;
									toEnd = -toStart;
									angle = Mathf.Max(Vector3.Angle(toStart, pair.endPose.forward), Vector3.Angle(toEnd, pair.startPose.forward));
									facingAngle = 180f - Vector3.Angle(pair.startPose.forward, pair.endPose.forward);
									if (facingAngle > angle)
									{
										angle = facingAngle;
									}

									if (angle < minBias)
									{
										pair.bias = angle;
										minBias = angle;
										bestBentPair = pair;
									}

									if (!(angle < 11f))
									{
										continue;
									}

									pair.endOffset = index - pivot;
									pair.bias = angle;
									playerAction_Build.posePairs.Add(pair);
									found = true;
									break;
								}

								if (!found)
								{
									toStart = pair.startPose.position - pair.endPose.position;
									toEnd = -toStart;
									angle = Mathf.Max(Vector3.Angle(toStart, pair.endPose.forward), Vector3.Angle(toEnd, pair.startPose.forward));
									facingAngle = 180f - Vector3.Angle(pair.startPose.forward, pair.endPose.forward);
									if (facingAngle > angle)
									{
										angle = facingAngle;
									}

									if (angle < 11f)
									{
										pair.bias = angle;
										playerAction_Build.posePairs.Add(pair);
									}
								}
							}
							else if (pairStartIsBelt)
							{
								int beltId = playerAction_Build.factory.entityPool[pair.startObjId].beltId;
								Assert.Positive(beltId);
								BeltComponent belt = cargoTraffic.beltPool[beltId];
								Assert.Positive(belt.segPathId);
								CargoPath beltPath = cargoTraffic.GetCargoPath(belt.segPathId);
								Assert.NotNull(beltPath);
								int rangeBegin = belt.segIndex - 5;
								int rangeEnd = belt.segIndex + belt.segLength + 5;
								int pivot = belt.segIndex + belt.segPivotOffset;
								if (rangeBegin < 4)
								{
									rangeBegin = 4;
								}

								if (rangeBegin > beltPath.pathLength - 5 - 1)
								{
									rangeBegin = beltPath.pathLength - 5 - 1;
								}

								if (rangeEnd < 4)
								{
									rangeEnd = 4;
								}

								if (rangeEnd > beltPath.pathLength - 5 - 1)
								{
									rangeEnd = beltPath.pathLength - 5 - 1;
								}

								if (pivot < 4)
								{
									pivot = 4;
								}

								if (pivot > beltPath.pathLength - 5 - 1)
								{
									pivot = beltPath.pathLength - 5 - 1;
								}

								bool found = false;
								for (int index = rangeBegin; index < rangeEnd; index++)
								{
									float projection = Vector3.Dot(toStart, pair.endPose.forward);
									Vector3 p0 = beltPath.pointPos[index];
									Vector3 p1 = beltPath.pointPos[index + 1];
									Vector3 point = pair.endPose.position + pair.endPose.forward * projection;
									float t = Kit.ClosestPoint2Straight(p0, p1, point);
									if (!(t >= 0f) || !(t <= 1f))
									{
										continue;
									}

									pair.startPose.position = p0 + (p1 - p0) * t;
									pair.startPose.position = pair.startPose.position - pair.startPose.position.normalized * 0.15f;
									pair.startPose.rotation = Quaternion.Slerp(beltPath.pointRot[index], beltPath.pointRot[index + 1], t);
									Quaternion candidate = pair.startPose.rotation * Quaternion.Euler(0f, 90f, 0f);
									Vector3 candidateForward = candidate.Forward();
									if (Vector3.Angle(toEnd, candidateForward) < 40f)
									{
										pair.startPose.rotation = candidate;
									}

									candidate = pair.startPose.rotation * Quaternion.Euler(0f, 180f, 0f);
									candidateForward = candidate.Forward();
									if (Vector3.Angle(toEnd, candidateForward) < 40f)
									{
										pair.startPose.rotation = candidate;
									}

									candidate = pair.startPose.rotation * Quaternion.Euler(0f, -90f, 0f);
									candidateForward = candidate.Forward();
									if (Vector3.Angle(toEnd, candidateForward) < 40f)
									{
										pair.startPose.rotation = candidate;
									}

									toStart = pair.startPose.position - pair.endPose.position;
									toEnd = -toStart;
									angle = Mathf.Max(Vector3.Angle(toStart, pair.endPose.forward), Vector3.Angle(toEnd, pair.startPose.forward));
									facingAngle = 180f - Vector3.Angle(pair.startPose.forward, pair.endPose.forward);
									if (facingAngle > angle)
									{
										angle = facingAngle;
									}

									if (angle < minBias)
									{
										pair.bias = angle;
										minBias = angle;
										bestBentPair = pair;
									}

									if (!(angle < 11f))
									{
										continue;
									}

									pair.startOffset = index - pivot;
									pair.bias = angle;
									playerAction_Build.posePairs.Add(pair);
									found = true;
									break;
								}

								if (!found)
								{
									toStart = pair.startPose.position - pair.endPose.position;
									toEnd = -toStart;
									angle = Mathf.Max(Vector3.Angle(toStart, pair.endPose.forward), Vector3.Angle(toEnd, pair.startPose.forward));
									facingAngle = 180f - Vector3.Angle(pair.startPose.forward, pair.endPose.forward);
									if (facingAngle > angle)
									{
										angle = facingAngle;
									}

									if (angle < 11f)
									{
										pair.bias = angle;
										playerAction_Build.posePairs.Add(pair);
									}
								}
							}
							else if (angle < 14f)
							{
								pair.bias = angle;
								playerAction_Build.posePairs.Add(pair);
							}
							else
							{
								hasBentPair = true;
							}
						}
					}

					if (playerAction_Build.posePairs.Count > 0)
					{
						float bestScore = 1000f;
						float rayLength = Vector3.Distance(playerAction_Build.currMouseRay.origin, playerAction_Build.cursorTarget) + 10f;
						PlayerAction_Build.PosePair chosenPair = default(PlayerAction_Build.PosePair);
						bool hasChosen = false;
						for (int pairIndex = 0; pairIndex < playerAction_Build.posePairs.Count; pairIndex++)
						{
							Vector3 rayStart = playerAction_Build.currMouseRay.origin;
							Vector3 rayEnd = playerAction_Build.currMouseRay.origin + playerAction_Build.currMouseRay.direction * rayLength;
							PlayerAction_Build.PosePair currentPair = playerAction_Build.posePairs[pairIndex];
							Vector3 lineStart = currentPair.startPose.position + currentPair.startPose.up * 0.5f;
							Vector3 lineEnd = currentPair.endPose.position + currentPair.endPose.up * 0.5f;
							Vector3 span = lineEnd - lineStart;
							lineStart -= span * 5f;
							lineEnd += span * 5f;
							Kit.ClosestPoint(rayStart, rayEnd, lineStart, lineEnd, out var closestOnRay, out var closestOnLine);
							float score = Vector3.Distance(closestOnRay, closestOnLine) + Vector3.Distance(playerAction_Build.cursorTarget, playerAction_Build.posePairs[pairIndex].endPose.position) * 0.5f + Vector3.Distance(playerAction_Build.startTarget, playerAction_Build.posePairs[pairIndex].startPose.position) * 0.5f;
							score += Mathf.Abs(playerAction_Build.posePairs[pairIndex].bias) * 0.06f;
							if (score < bestScore)
							{
								bestScore = score;
								chosenPair = playerAction_Build.posePairs[pairIndex];
								hasChosen = true;
							}
						}

						if (hasChosen)
						{
							playerAction_Build.waitConfirm = true;
							inserterPreview.lpos = chosenPair.startPose.position;
							inserterPreview.lrot = chosenPair.startPose.rotation;
							inserterPreview.lpos2 = chosenPair.endPose.position;
							inserterPreview.lrot2 = chosenPair.endPose.rotation * Quaternion.Euler(0f, 180f, 0f);
							inserterPreview.ignoreCollider = false;
							inserterPreview.outputObjId = chosenPair.endObjId;
							inserterPreview.outputFromSlot = 0;
							inserterPreview.outputToSlot = chosenPair.endSlot;
							inserterPreview.outputOffset = chosenPair.endOffset;
							inserterPreview.inputObjId = chosenPair.startObjId;
							inserterPreview.inputToSlot = 1;
							inserterPreview.inputFromSlot = chosenPair.startSlot;
							inserterPreview.inputOffset = chosenPair.startOffset;
						}
					}
					else if (hasBentPair)
					{
						playerAction_Build.waitConfirm = true;
						inserterPreview.condition = EBuildCondition.BadDirection;
						inserterPreview.lpos = bestBentPair.startPose.position;
						inserterPreview.lrot = bestBentPair.startPose.rotation;
						inserterPreview.lpos2 = bestBentPair.endPose.position;
						inserterPreview.lrot2 = bestBentPair.endPose.rotation * Quaternion.Euler(0f, 180f, 0f);
						inserterPreview.ignoreCollider = false;
						inserterPreview.outputObjId = bestBentPair.endObjId;
						inserterPreview.outputFromSlot = 0;
						inserterPreview.outputToSlot = bestBentPair.endSlot;
						inserterPreview.outputOffset = bestBentPair.endOffset;
						inserterPreview.inputObjId = bestBentPair.startObjId;
						inserterPreview.inputToSlot = 1;
						inserterPreview.inputFromSlot = bestBentPair.startSlot;
						inserterPreview.inputOffset = bestBentPair.startOffset;
					}
					else
					{
						inserterPreview.condition = EBuildCondition.NotInserter;
					}
				}
				else
				{
					inserterPreview.condition = EBuildCondition.NotInserter;
					inserterPreview.inputObjId = playerAction_Build.startObjId;
				}

				if (VFInput.readyToBuild)
				{
					inserterTipShown = true;
					UIInserterBuildTip inserterBuildTip = UIRoot.instance.uiGame.inserterBuildTip;
					inserterBuildTip.tryFindFilter = playerAction_Build.copyFilterId;
					UIRoot.instance.uiGame.OpenInserterBuildTip();
					inserterBuildTip.direction = (inserterPreview.lpos2 - inserterPreview.lpos).normalized;
					inserterBuildTip.output = false;
					inserterBuildTip.input = false;
					inserterBuildTip.desc = inserterPreview.desc;
					if (inserterPreview.outputObjId > 0)
					{
						EntityData outputEntity = playerAction_Build.factory.entityPool[inserterPreview.outputObjId];
						if (outputEntity.beltId == 0 && outputEntity.inserterId == 0)
						{
							inserterBuildTip.input = true;
						}

						if (outputEntity.beltId > 0)
						{
							inserterBuildTip.inputBelt = true;
						}
					}

					if (inserterPreview.inputObjId > 0)
					{
						EntityData inputEntity = playerAction_Build.factory.entityPool[inserterPreview.inputObjId];
						if (inputEntity.beltId == 0 && inputEntity.inserterId == 0)
						{
							inserterBuildTip.output = true;
						}

						if (inputEntity.beltId > 0)
						{
							inserterBuildTip.outputBelt = true;
						}

						inserterBuildTip.SetOutputEntity(inserterPreview.inputObjId);
					}
					else
					{
						inserterBuildTip.SetOutputEntity(0);
					}

					if (inserterPreview.outputObjId > 0)
					{
						inserterBuildTip.position = (inserterPreview.lpos + inserterPreview.lpos2) * 0.5f;
						inserterBuildTip.position1 = inserterPreview.lpos;
						inserterBuildTip.position2 = inserterPreview.lpos2;
					}
					else
					{
						inserterBuildTip.direction = Vector3.zero;
						inserterBuildTip.position = playerAction_Build.GetObjectPose(playerAction_Build.startObjId).position;
						inserterBuildTip.position1 = playerAction_Build.GetObjectPose(playerAction_Build.startObjId).position;
						inserterBuildTip.position2 = playerAction_Build.GetObjectPose(playerAction_Build.startObjId).position;
					}

					inserterPreview.filterId = inserterBuildTip.selectedFilter;
				}
			}
		}
		else
		{
			playerAction_Build.previewPose.position = Vector3.zero;
			playerAction_Build.previewPose.rotation = Quaternion.identity;
			playerAction_Build.ClearBuildPreviews();
		}

		if (!inserterTipShown)
		{
			UIRoot.instance.uiGame.CloseInserterBuildTip();
		}

		if (!beltTipShown)
		{
			UIRoot.instance.uiGame.beltBuildTip.SetOutputEntity(0);
			UIRoot.instance.uiGame.CloseBeltBuildTip();
		}

		return false;
	}
}
