/*
 * Lets the local player use ladders while carrying items, optionally climbs a ladder automatically
 * when the player walks into it, and lets the player jump off with Space. A trigger counts as a
 * ladder if its isLadder flag is set, its name contains "ladder", or its hover tip contains
 * "Climb". Matching triggers are rewritten to allow held items and to use no special animation or
 * hold. The Update prefix and both hover-tip hooks reconfigure the hovered trigger, and the prefix
 * also reconfigures every InteractTrigger in the scene every 1.5 seconds. The Update postfix
 * handles jumping off and auto-mounting, using two shared timestamps so that the two actions don't
 * immediately undo each other.
 */
using System;
using HarmonyLib;
using UnityEngine;
using GameNetcodeStuff;
using TMPro;
using UnityEngine.InputSystem;
using BepInEx;

namespace DungeonSizeLimiter.Patches
{
    [HarmonyPatch]
    public static class LadderPatches
    {
        /// <summary>
        /// Time before which auto-mounting is blocked after a jump-off; it is set 0.55 seconds
        /// ahead when the player jumps.
        /// </summary>
        private static float jumpCooldownTime = 0f;
        /// <summary>
        /// Time of the last auto-mount; a new attempt needs at least 0.4 seconds after it.
        /// </summary>
        private static float lastMountTime = 0f;
        /// <summary>
        /// Next time the whole scene is scanned for ladder triggers.
        /// </summary>
        private static float nextLadderScanTime = 0f;
        private static bool loggedHeartbeat = false;

        /// <summary>
        /// Any one test is enough, and both text tests ignore case. A trigger named "LadderTop"
        /// matches even when isLadder is false.
        /// </summary>
        private static bool IsLadderTrigger(InteractTrigger trig)
        {
            if (trig == null) return false;
            if (trig.isLadder) return true;
            if (trig.name != null && trig.name.IndexOf("ladder", StringComparison.OrdinalIgnoreCase) >= 0) return true;
            if (trig.hoverTip != null && trig.hoverTip.IndexOf("Climb", StringComparison.OrdinalIgnoreCase) >= 0) return true;
            return false;
        }

        /// <summary>
        /// Overwrites these flags every time it is called, so the settings apply again even if
        /// something else resets them.
        /// </summary>
        private static void ConfigureLadderTrigger(InteractTrigger trig)
        {
            if (trig == null) return;
            trig.isLadder = true;
            trig.twoHandedItemAllowed = true;
            trig.oneHandedItemAllowed = true;
            trig.specialCharacterAnimation = false;
            trig.holdInteraction = false;
            trig.interactable = true;
        }

        [HarmonyPatch(typeof(PlayerControllerB), "Update")]
        [HarmonyPrefix]
        public static void PlayerUpdate_Prefix(PlayerControllerB __instance)
        {
            try
            {
                if (!Configuration.EnableTwoHandedLadders.Value) return;
                if (__instance == null || !__instance.IsOwner) return;

                if (!loggedHeartbeat && __instance.isPlayerControlled)
                {
                    loggedHeartbeat = true;
                    Plugin.Log?.LogInfo("[Ladders] PlayerControllerB.Update hook verified active on local player!");
                }

                if (__instance.hoveringOverTrigger != null && IsLadderTrigger(__instance.hoveringOverTrigger))
                {
                    ConfigureLadderTrigger(__instance.hoveringOverTrigger);
                }

                // FindObjectsOfType searches the whole scene, so it is throttled. A scan at
                // Time.time 10.0 means the next one happens at 11.5 or later.
                if (Time.time >= nextLadderScanTime)
                {
                    nextLadderScanTime = Time.time + 1.5f;
                    InteractTrigger[] allTriggers = UnityEngine.Object.FindObjectsOfType<InteractTrigger>();
                    if (allTriggers != null)
                    {
                        for (int i = 0; i < allTriggers.Length; i++)
                        {
                            if (IsLadderTrigger(allTriggers[i]))
                            {
                                ConfigureLadderTrigger(allTriggers[i]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogWarning("[Ladders] Prefix error: " + ex.Message);
            }
        }

        [HarmonyPatch(typeof(PlayerControllerB), "Update")]
        [HarmonyPostfix]
        public static void PlayerUpdate_Postfix(PlayerControllerB __instance)
        {
            try
            {
                if (!Configuration.EnableTwoHandedLadders.Value) return;
                if (__instance == null || !__instance.IsOwner || !__instance.isPlayerControlled || __instance.isPlayerDead) return;

                if (__instance.hoveringOverTrigger != null && IsLadderTrigger(__instance.hoveringOverTrigger))
                {
                    ConfigureLadderTrigger(__instance.hoveringOverTrigger);
                    if (__instance.cursorTip != null)
                    {
                        // The game sets the hover text itself, so it is replaced here, after
                        // Update, to advertise walk-up climbing.
                        __instance.cursorTip.text = "Climb : [Walk / W] or [E]";
                    }
                }

                if (__instance.isClimbingLadder)
                {
                    // Three input sources are checked: the Input System keyboard, BepInEx's
                    // UnityInput, and the game's Jump action. Any one of them counts. If one
                    // throws, the results already set still stand.
                    bool jumpPressed = false;
                    try
                    {
                        if (Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame)
                        {
                            jumpPressed = true;
                        }
                        if (BepInEx.UnityInput.Current.GetKeyDown(KeyCode.Space))
                        {
                            jumpPressed = true;
                        }
                        if (__instance.playerActions != null)
                        {
                            if (__instance.playerActions.Movement.Jump.triggered)
                            {
                                jumpPressed = true;
                            }
                        }
                    }
                    catch { }

                    if (jumpPressed)
                    {
                        // Leaves the ladder animation, re-enables the character controller, and
                        // applies one Move step backward from the facing direction plus 3.5 up,
                        // scaled by deltaTime. With a boost of 6 at deltaTime 0.016, that is about
                        // 0.096 back and 0.056 up.
                        __instance.CancelSpecialTriggerAnimations();
                        if (__instance.thisController != null)
                        {
                            __instance.thisController.enabled = true;
                            float boostForce = Configuration.LadderBoostForce.Value;
                            Vector3 boostVelocity = (-__instance.transform.forward * boostForce) + (Vector3.up * 3.5f);
                            __instance.thisController.Move(boostVelocity * Time.deltaTime);
                        }
                        // The cooldown keeps a held W from mounting the same ladder again straight
                        // away; the return also skips the auto-mount check this frame.
                        jumpCooldownTime = Time.time + 0.55f;
                        Plugin.Log?.LogInfo("[Ladders] HL1: Jumped off ladder with Space.");
                        return;
                    }
                }

                if (Configuration.EnableAutoLadderClimb.Value &&
                    !__instance.isClimbingLadder &&
                    !__instance.inSpecialInteractAnimation &&
                    !__instance.inTerminalMenu &&
                    !__instance.isTypingChat &&
                    Time.time > jumpCooldownTime &&
                    Time.time - lastMountTime > 0.4f)
                {
                    // Walking counts as forward stick or movement input above 0.1, or a held W key
                    // from either keyboard API.
                    bool walkInput = __instance.moveInputVector.y > 0.1f;
                    try
                    {
                        if (Keyboard.current != null && Keyboard.current.wKey.isPressed)
                        {
                            walkInput = true;
                        }
                        if (BepInEx.UnityInput.Current.GetKey(KeyCode.W))
                        {
                            walkInput = true;
                        }
                    }
                    catch { }

                    if (walkInput)
                    {
                        InteractTrigger targetLadder = null;

                        // The hovered ladder is preferred, but only if its transform is within 2.2
                        // units of the player's position.
                        if (__instance.hoveringOverTrigger != null && IsLadderTrigger(__instance.hoveringOverTrigger))
                        {
                            float dist = Vector3.Distance(__instance.transform.position, __instance.hoveringOverTrigger.transform.position);
                            if (dist < 2.2f)
                            {
                                targetLadder = __instance.hoveringOverTrigger;
                            }
                        }

                        if (targetLadder == null)
                        {
                            // The fallback search uses a 1.35-unit sphere around the controller's
                            // bounds center, or around a point 1 unit above the player's position
                            // if there is no controller. A layer mask of -1 covers every layer,
                            // and trigger colliders are included.
                            Vector3 playerCenter = __instance.thisController != null ? __instance.thisController.bounds.center : __instance.transform.position + Vector3.up * 1.0f;
                            Collider[] colliders = Physics.OverlapSphere(playerCenter, 1.35f, -1, QueryTriggerInteraction.Collide);
                            if (colliders != null)
                            {
                                for (int i = 0; i < colliders.Length; i++)
                                {
                                    Collider col = colliders[i];
                                    if (col == null || col == __instance.thisController) continue;

                                    // The InteractTrigger is searched for on the collider itself,
                                    // then on its parents, then on its children.
                                    InteractTrigger trig = col.GetComponent<InteractTrigger>() ?? col.GetComponentInParent<InteractTrigger>() ?? col.GetComponentInChildren<InteractTrigger>();
                                    if (trig == null || !IsLadderTrigger(trig)) continue;

                                    Vector3 dir = col.bounds.center - playerCenter;
                                    dir.y = 0f;
                                    Vector3 forward = __instance.transform.forward;
                                    forward.y = 0f;

                                    // Uses horizontal direction only. A ladder is taken if its
                                    // center is almost directly under or over the player (a
                                    // squared distance below 0.05, about 0.22 units) or within
                                    // about 81 degrees of the facing direction (a dot product
                                    // above 0.15). The first collider that passes is used.
                                    if (dir.sqrMagnitude < 0.05f || Vector3.Dot(forward.normalized, dir.normalized) > 0.15f)
                                    {
                                        targetLadder = trig;
                                        break;
                                    }
                                }
                            }
                        }

                        if (targetLadder != null && !targetLadder.isPlayingSpecialAnimation && __instance.thisPlayerBody != null)
                        {
                            lastMountTime = Time.time;
                            ConfigureLadderTrigger(targetLadder);

                            // During Interact the player is shown as not two-handed and not in the
                            // ship room. The finally block restores both values even if Interact
                            // throws.
                            bool oldTwoHanded = __instance.twoHanded;
                            bool oldHangar = __instance.isInHangarShipRoom;

                            __instance.twoHanded = false;
                            __instance.isInHangarShipRoom = false;

                            try
                            {
                                targetLadder.Interact(__instance.thisPlayerBody);
                            }
                            finally
                            {
                                __instance.twoHanded = oldTwoHanded;
                                __instance.isInHangarShipRoom = oldHangar;
                            }
                            Plugin.Log?.LogInfo("[Ladders] HL1: Auto-mounted ladder '" + targetLadder.name + "' via walk-up!");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogWarning("[Ladders] Postfix error: " + ex.Message);
            }
        }

        [HarmonyPatch(typeof(PlayerControllerB), "SetHoverTipAndCurrentInteractTrigger")]
        [HarmonyPrefix]
        public static void SetHoverTip_Prefix(PlayerControllerB __instance)
        {
            if (!Configuration.EnableTwoHandedLadders.Value) return;
            if (__instance != null && __instance.hoveringOverTrigger != null && IsLadderTrigger(__instance.hoveringOverTrigger))
            {
                ConfigureLadderTrigger(__instance.hoveringOverTrigger);
            }
        }

        [HarmonyPatch(typeof(PlayerControllerB), "SetHoverTipAndCurrentInteractTrigger")]
        [HarmonyPostfix]
        public static void SetHoverTip_Postfix(PlayerControllerB __instance)
        {
            if (!Configuration.EnableTwoHandedLadders.Value) return;
            if (__instance != null && __instance.hoveringOverTrigger != null && IsLadderTrigger(__instance.hoveringOverTrigger))
            {
                // Reconfigures the trigger again and replaces the text the game just set, matching
                // the prompt shown in the Update postfix.
                ConfigureLadderTrigger(__instance.hoveringOverTrigger);
                if (__instance.cursorTip != null)
                {
                    __instance.cursorTip.text = "Climb : [Walk / W] or [E]";
                }
            }
        }
    }
}
