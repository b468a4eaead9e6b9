/*
 * Gates, builds and sends gameplay telemetry events through a lazily created Analytics_DeltaDNA
 * instance. OneTimeInitialize registers a change listener on CvarDataCollectionAllowed. That
 * listener copies the cvar into IsCollectionEnabled. On the first enabling it also creates and
 * initializes the instance with a hashed user id, then sends a snapshot of all tracked options.
 * Each non-empty Report method checks IsCollectionEnabled, fills one event object from game state
 * plus shared fields (seconds played, multiplayer flag, version string) and calls Send. The
 * Extract helpers turn items, entities and killers into small info records with zero or
 * placeholder values for null input, and the exit coroutine stops the instance and waits until it
 * has finished sending.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Security.Cryptography;

public static class Analytics
{
    /// <summary>
    /// Switch read by the Report methods before they build an event. It is written by
    /// OnDataCollectionPolicyChanged and cleared by the exit coroutine. Because the setter is
    /// public, other code can change it without the instance being created.
    /// </summary>
    public static bool IsCollectionEnabled { get; set; }
    
    /// <summary>
    /// Created at most once, the first time collection becomes enabled. It stays null when
    /// collection was never enabled or the NoAnalytics config flag is set, and nothing here clears
    /// it when collection is later disabled.
    /// </summary>
    public static Analytics_DeltaDNA DeltaDNA { get; private set; }
    /// <summary>
    /// False while no instance exists, so the exit coroutine's wait loop ends at once in that case.
    /// </summary>
    public static bool IsSending { get { return DeltaDNA != null && DeltaDNA.IsSending; } }

    private static void GetProductCount(ref Analytics_DeltaDNA.ProductCounts productCounts)
    {
    }

    /// <summary>
    /// Registers OnDataCollectionPolicyChanged as the cvar's change listener on the first call
    /// only; later calls do nothing.
    /// </summary>
    public static void OneTimeInitialize()
    {
        if (!_oneTimeInitialized)
        {
            // Set before registering, so a repeated call cannot add a second listener.
            _oneTimeInitialized = true;
            CvarDataCollectionAllowed.AddAndExecuteChangeListener(OnDataCollectionPolicyChanged);
        }
    }

    /// <summary>
    /// Returns the DRM watcher timer's SecondsPlayed rounded up, e.g. 12.2 becomes 13 and 0.0 stays
    /// 0. It is passed as a delegate into the instance and also called directly for each event.
    /// </summary>
    private static int GetTimeSinceFirstRun()
    {
        return Mathf.CeilToInt((float)ylands.DrmWatcher.Instance.Timer.SecondsPlayed);
    }

    /// <summary>
    /// Builds a pseudonymous id. The account id and the OS user name are combined through the
    /// Interlace extension, hashed with SHA-256 and Base64 encoded, so the 32-byte hash always
    /// becomes a 44-character string and neither input is sent as it stands.
    /// </summary>
    private static string GetUserIdForAnalytics()
    {
        string userName = ylands.Credentials.Id;
        string machineName = System.Environment.UserName;

        // Interlace yields a character sequence, which is turned back into a string so it can be
        // UTF-8 encoded for hashing.
        string inter = new string(userName.Interlace(machineName).ToArray());

        SHA256Managed sha = new SHA256Managed();
        byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(inter));

        return System.Convert.ToBase64String(hash);
    }

    /// <summary>
    /// Counts as multiplayer when running as a client, or when the server has more than one open
    /// connection. With one connection and not a client the result is false; with two connections
    /// it is true.
    /// </summary>
    private static bool IsMultiplayer()
    {
        return ylands.g.IsClient || ylands.mp.Server.Instance.Connections.Count > 1;
    }
    
    /// <summary>
    /// Runs when the data collection cvar changes. The NoAnalytics config switch returns at once,
    /// leaving IsCollectionEnabled and DeltaDNA untouched.
    /// </summary>
    private static void OnDataCollectionPolicyChanged()
    {
        if (GameConfig.GetBool("NoAnalytics"))
        {
            return;
        }
        
        // The opt-out is reported before the flag is updated because ReportOptions only sends
        // while IsCollectionEnabled is still true. Reversing the order would drop this final
        // "False" option event.
        var oldAllowDataCollection = IsCollectionEnabled;
        if (oldAllowDataCollection && !CvarDataCollectionAllowed.Value && DeltaDNA != null)
        {
            ReportOptions(CvarDataCollectionAllowed.Name, false.ToString());
        }
        
        IsCollectionEnabled = CvarDataCollectionAllowed.Value;

        // The instance is built only on the first enable. Turning collection off and on again
        // later just flips the flag and reuses the existing instance, without re-running Init or
        // ReportAllOptions.
        if (IsCollectionEnabled && DeltaDNA == null)
        {
            // The first three arguments are method delegates, so time played, product counts and
            // the multiplayer check are evaluated whenever the instance invokes them rather than
            // captured once here.
            DeltaDNA = new Analytics_DeltaDNA(GetTimeSinceFirstRun, GetProductCount, IsMultiplayer, ylands.DrmWatcher.Instance.IsTrial, ylands.GameVersion.CurrentCompleteVersionString);
            // Supplies the override used to send the game-ended event. It builds an event from
            // scene time, minimum, maximum and average frame rate, and the compact graphics config
            // string; the ddna argument is not read.
            DeltaDNA.Settings.OnSendGameEndedEventOverride = ddna =>
            {
                var evt = new Analytics_DeltaDNA.EvtGameEnded(GetTimeSinceFirstRun(),
                                                              ylands.YlandsSceneStats.Instance.TimeInScene,
                                                              ylands.YlandsSceneStats.Instance.MinFps,
                                                              ylands.YlandsSceneStats.Instance.MaxFps,
                                                              ylands.YlandsSceneStats.Instance.AvgFps,
                                                              CreateCompactGfxConfigString());
                evt.Send();
            };
            // Events are flagged as non-test unless the process was started with the "tester"
            // command-line switch.
            DeltaDNA.Test = false;
            if (Commandline.Has("tester"))
            {
                DeltaDNA.Test = true;
            }

            // Init receives the hashed user id. The option snapshot comes next, and because
            // IsCollectionEnabled is already true at this point, each ReportOptions call inside it
            // passes its gate.
            DeltaDNA.Init(GetUserIdForAnalytics(), ylands.GameVersion.CurrentCompleteVersionString);
            ReportAllOptions();
        }
    }

    public static void ReportNewPlayer()
    {
    }

    public static void ReportClientDevice(string device)
    {
    }

    public static void ReportGameStarted()
    {
    }

    /// <summary>
    /// Returns the started coroutine so a caller can yield on it, or null when collection is off. A
    /// caller yielding that null inside a Unity coroutine just waits one frame.
    /// </summary>
    public static Coroutine ReportGameEndedAndFlushEventsAsync(MonoBehaviour host)
    {
        if (IsCollectionEnabled)
        {
            return host.StartCoroutine(ReportGameExitAndWaitForSendCoro());
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Stops the instance, then clears the flag so later Report calls send nothing. It then polls
    /// IsSending once per frame until queued events are out. DeltaDNA is dereferenced directly, so
    /// this expects the instance to exist whenever IsCollectionEnabled was true.
    /// </summary>
    static IEnumerator ReportGameExitAndWaitForSendCoro()
    {
        DeltaDNA.Stop();
        IsCollectionEnabled = false;
        while (IsSending)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Float settings are rounded with Mathf.RoundToInt, which sends exact halves to the even
    /// neighbour, e.g. size 2.5 becomes 2 and 3.5 becomes 4. simpleCreatorUsed is false for callers
    /// that do not pass it.
    /// </summary>
    public static void ReportYlandCreated(
        ylands.YlandSettings settings, bool simpleCreatorUsed = false)
    {
        if (IsCollectionEnabled)
        {
            var yland = new Analytics_DeltaDNA.EvtYlandCreated();
            yland.ylandName = settings.mName;
            yland.ylandSeed = settings.mSeed;
            yland.ylandSize = Mathf.RoundToInt(settings.mSize);
            yland.ylandFractality = Mathf.RoundToInt(settings.mFractality);
            yland.landCount = settings.mYlandCount;
            yland.ylandHeight = Mathf.RoundToInt(settings.mHeight);
            yland.biomeID = (int)settings.mBiomeAreaID;
            yland.latitude = Mathf.RoundToInt((float)settings.mLatitude);
            yland.longitude = Mathf.RoundToInt((float)settings.mLongitude);
            yland.ylandGuid = settings.mGuid.ToString();
            yland.initialTimeScale = Mathf.RoundToInt(settings.mInitialGameTimeScale);
            // Rounds the in-game clock to the nearest hour: 14:29 gives 14, 14:30 gives 15, and
            // 23:45 gives 24 because the sum is not wrapped.
            yland.initialHours = settings.mYlandDateTime.Hour + (settings.mYlandDateTime.Minute >= 30 ? 1 : 0);
            yland.simpleModeCreatorUsed = simpleCreatorUsed;
            yland.timeSinceFirstRun = GetTimeSinceFirstRun();
            yland.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            yland.Send();
        }
    }

    /// <summary>
    /// The deletion event carries only identity fields (name, seed, GUID) plus time and version,
    /// unlike the creation event's full terrain settings.
    /// </summary>
    public static void ReportYlandDeleted(ylands.YlandSettings settings)
    {
        if (IsCollectionEnabled)
        {
            var yland = new Analytics_DeltaDNA.EvtYlandDeleted();
            yland.ylandName = settings.mName;
            yland.ylandSeed = settings.mSeed;
            yland.ylandGuid = settings.mGuid.ToString();
            yland.timeSinceFirstRun = GetTimeSinceFirstRun();
            yland.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            yland.Send();
        }
    }

    /// <summary>
    /// Same field set as ReportYlandDeleted, sent as a modification event.
    /// </summary>
    public static void ReportYlandModified(ylands.YlandSettings settings)
    {
        if (IsCollectionEnabled)
        {
            var yland = new Analytics_DeltaDNA.EvtYlandModified();
            yland.ylandName = settings.mName;
            yland.ylandSeed = settings.mSeed;
            yland.ylandGuid = settings.mGuid.ToString();
            yland.timeSinceFirstRun = GetTimeSinceFirstRun();
            yland.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            yland.Send();
        }
    }

    /// <summary>
    /// Mission name and tutorial flag come from the current game state's scenario, not from the
    /// yland argument. The yland supplies only its GUID.
    /// </summary>
    public static void ReportMissionStarted(ylands.YlandSettings yland, Guid sessionGuid, ylands.Player player, bool bAsClient)
    {
        if (IsCollectionEnabled)
        {
            var evt = new Analytics_DeltaDNA.EvtMissionStarted();
            evt.missionName = ylands.g.GameState.Scenario.Name;
            // True only when the running scenario's GUID equals YSaveManager.TutorialGuid.
            evt.isTutorial = ylands.g.GameState.Scenario.Guid == ylands.persistence.YSaveManager.TutorialGuid;
            evt.sessionGuid = sessionGuid.ToString();
            evt.ylandGuid = yland.mGuid.ToString();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.asClient = bAsClient;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// sessionDurationSeconds is sent unchanged as timeInSession, while the tutorial flag is
    /// derived from the scenario GUID just as in ReportMissionStarted.
    /// </summary>
    public static void ReportMissionCompleted(ylands.YlandSettings yland, Guid sessionGuid, ylands.Player player, bool bAsClient, int sessionDurationSeconds, bool isTutorial)
    {
        if (IsCollectionEnabled)
        {
            var evt = new Analytics_DeltaDNA.EvtMissionCompleted();
            evt.missionName = ylands.g.GameState.Scenario.Name;
            evt.isTutorial = ylands.g.GameState.Scenario.Guid == ylands.persistence.YSaveManager.TutorialGuid;
            evt.sessionGuid = sessionGuid.ToString();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.asClient = bAsClient;
            evt.ylandGuid = yland.mGuid.ToString();
            evt.timeInSession = sessionDurationSeconds;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// The selrovelId string is passed through unchanged as playerSelrovelId, together with the
    /// session and yland GUIDs in their default string form.
    /// </summary>
    public static void ReportClientJoinedPlay(ylands.YlandSettings yland, string selrovelId, Guid sessionGuid)
    {
        if (IsCollectionEnabled)
        {
            var evt = new Analytics_DeltaDNA.EvtClientJoined();
            evt.playerSelrovelId = selrovelId;
            evt.sessionGuid = sessionGuid.ToString();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.ylandGuid = yland.mGuid.ToString();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// Session time arrives as float seconds and is rounded to an int, e.g. 59.5 becomes 60 and
    /// 58.5 becomes 58 under round-half-to-even.
    /// </summary>
    public static void ReportClientLeftPlay(ylands.YlandSettings yland, string selrovelId, float timeInSession, Guid sessionGuid)
    {
        if (IsCollectionEnabled)
        {
            var evt = new Analytics_DeltaDNA.EvtClientLeft();
            evt.playerSelrovelId = selrovelId;
            evt.sessionGuid = sessionGuid.ToString();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.timeInSession = Mathf.RoundToInt(timeInSession);
            evt.ylandGuid = yland.mGuid.ToString();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// Colours are sent in their ToString form, so the reported text depends on the colour type's
    /// formatting. Variant and body type values are copied as they are.
    /// </summary>
    public static void ReportCharacterCreated(string name, ylands.CharacterBodyDescriptor body)
    {
        if (IsCollectionEnabled)
        {
            var evt = new Analytics_DeltaDNA.EvtCharacterCreated();
            evt.playerName = name;
            evt.skinColor = body.SkinColor.ToString();
            evt.hairColor = body.HairColor.ToString();
            evt.hairVariant = body.HairType;
            evt.headVariant = body.HeadType;
            evt.bodyType = body.BodyType;
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// Generic option event: newValue goes into the action field. It serves single changes, the
    /// opt-out report and the full snapshot in ReportAllOptions.
    /// </summary>
    public static void ReportOptions(string option, string newValue)
    {
        if (IsCollectionEnabled)
        {
            var evt = new Analytics_DeltaDNA.EvtOptions();
            evt.option = option;
            evt.action = newValue;
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// Sends one options event per tracked cvar using each value's ToString. It has no gate of its
    /// own and relies on ReportOptions to drop everything while collection is off.
    /// </summary>
    public static void ReportAllOptions()
    {
        foreach(var tracked in TrackedCvars.All)
        {
            ReportOptions(tracked.Name, tracked.ValueAsObject.ToString());
        }
    }

    public static void ReportCommandExecution(string command, bool valid)
    {
        if (IsCollectionEnabled)
        {
            var evt = new Analytics_DeltaDNA.EvtCommandExecuted();
            evt.command = command;
            evt.valid = valid;
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// Resolves the looted entity from the command's reference. A missing entity, or one with
    /// neither a LootModule nor an Item module, ends the call without sending.
    /// </summary>
    public static void ReportLootEntity_PreExecute(ylands.CmdLootEntity cmdLoot)
    {
        if (IsCollectionEnabled)
        {
            var entity = ylands.g.World.GetEntity(cmdLoot.Entity);
            if (entity == null)
                return;

            ylands.ItemPrototype itemProto;
            int itemCount;
            var lootModule = entity.GetModule<ylands.LootModule>();
            if (lootModule != null)
            {
                itemProto = lootModule.Loot;
                // A positive LootStep is reported as the amount, otherwise the full Count:
                // LootStep 3 with Count 10 reports 3, and LootStep 0 with Count 10 reports 10.
                itemCount = lootModule.LootStep > 0 ? lootModule.LootStep : lootModule.Count;
            }
            else
            {
                var item = entity.GetModule<ylands.Item>();
                if (item == null)
                    return;

                itemProto = item.Prototype;
                itemCount = item.Count;
            }

            var itemInfo = ExtractItemInfo(itemProto);
            var evt = new Analytics_DeltaDNA.EvtLoot();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.itemAmount = itemCount;
            evt.itemAssetId = itemInfo.itemAssetId.ToString();
            evt.itemName = itemInfo.itemName;
            evt.entityAssetId = entity.Prototype.ID.ToString();
            evt.entityName = entity.Name;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// The action id is sent via ToString of cmdAct.Action itself, while the name comes from
    /// Action.Name.
    /// </summary>
    public static void ReportActing_PreExecute(ylands.CmdAct cmdAct)
    {
        if (IsCollectionEnabled)
        {
            var evt = new Analytics_DeltaDNA.EvtAct();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.actionId = cmdAct.Action.ToString();
            evt.actionName = cmdAct.Action.Name;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// Skips silently when the target or the interaction's action is null. A null contextItem is
    /// reported as the "INTERNAL_HAND" placeholder with asset id 0.
    /// </summary>
    public static void ReportInteract_PreExecute(ylands.Entity target, ylands.Item contextItem, ylands.Interaction interaction)
    {
        if (IsCollectionEnabled && target != null && interaction.Action != null)
        {
            var itemInfo = ExtractItemInfo(contextItem);
            var evt = new Analytics_DeltaDNA.EvtInteract();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.actionId = interaction.Action.ID.ToString();
            evt.actionName = interaction.Action.Name;
            evt.itemAssetId = itemInfo.itemAssetId.ToString();
            evt.itemName = itemInfo.itemName;
            evt.targetName = target.Name;
            evt.targetAssetId = target.Prototype.ID.ToString();
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// Reports the issuer's active item at call time, so an empty hand shows up as the placeholder
    /// record.
    /// </summary>
    public static void ReportUseItem_PreExecute(ylands.CmdUseItem cmdUseItem)
    {
        if (IsCollectionEnabled)
        {
            var itemInfo = ExtractItemInfo(cmdUseItem.Issuer.ActiveItem);
            var evt = new Analytics_DeltaDNA.EvtUseItem();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.itemAssetId = itemInfo.itemAssetId.ToString();
            evt.itemName = itemInfo.itemName;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// Draw and release events share a field layout, and both name the issuer's active item as the
    /// weapon.
    /// </summary>
    public static void ReportRangedDraw_PreExecute(ylands.CmdRangedDraw cmdRangedDraw)
    {
        if (IsCollectionEnabled)
        {
            var itemInfo = ExtractItemInfo(cmdRangedDraw.Issuer.ActiveItem);
            var evt = new Analytics_DeltaDNA.EvtRangedDraw();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.weaponAssetId = itemInfo.itemAssetId.ToString();
            evt.weaponName = itemInfo.itemName;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    public static void ReportRangedRelease_PreExecute(ylands.CmdRangedRelease cmdRangedRelease)
    {
        if (IsCollectionEnabled)
        {
            var itemInfo = ExtractItemInfo(cmdRangedRelease.Issuer.ActiveItem);
            var evt = new Analytics_DeltaDNA.EvtRangedRelease();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.weaponAssetId = itemInfo.itemAssetId.ToString();
            evt.weaponName = itemInfo.itemName;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// Runs after the melee command. A pending dig smash takes priority and is reported as a
    /// terrain smash even when a target entity is also set. Otherwise a valid target produces an
    /// attack event, and with neither, nothing is sent.
    /// </summary>
    public static void ReportMelee_PostExecute(ylands.CmdMelee cmdMelee)
    {
        if (IsCollectionEnabled)
        {
            var itemInfo = ExtractItemInfo(cmdMelee.Issuer.ActiveItem);
            if (cmdMelee.Issuer.PendingDigSmash)
            {
                var evt = new Analytics_DeltaDNA.EvtMeleeTerrainSmash();
                evt.isMultiplayer = IsMultiplayer();
                evt.timeSinceFirstRun = GetTimeSinceFirstRun();
                evt.weaponAssetId = itemInfo.itemAssetId.ToString();
                evt.weaponName = itemInfo.itemName;
                evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
                evt.Send();
            }
            else if (cmdMelee.Entity.IsValid)
            {
                // If the reference no longer resolves to an entity, ExtractEntityInfo returns an
                // empty name and asset id 0 instead of dereferencing null.
                var targetEntityInfo = ExtractEntityInfo(ylands.g.World.GetEntity(cmdMelee.Entity));

                var evt = new Analytics_DeltaDNA.EvtMeleeAttack();
                evt.isMultiplayer = IsMultiplayer();
                evt.timeSinceFirstRun = GetTimeSinceFirstRun();
                evt.targetAssetId = targetEntityInfo.entityAssetId.ToString();
                evt.targetName = targetEntityInfo.entityName;
                evt.weaponAssetId = itemInfo.itemAssetId.ToString();
                evt.weaponName = itemInfo.itemName;
                evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
                evt.Send();
            }
        }
    }

    /// <summary>
    /// contentType starts as "empty" and is overwritten per slot type. Only the _opt fields
    /// matching that type are filled, and RECIPE sets just the content type.
    /// </summary>
    public static void ReportSetHotbarSlot_PreExecute(ylands.CmdHotbarSet cmdSetHotbarSlot)
    {
        if (IsCollectionEnabled)
        {
            var evt = new Analytics_DeltaDNA.EvtSetHotbar();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.contentType = "empty";
            switch (cmdSetHotbarSlot.Data.Type)
            {
                case ylands.HotbarSlotContentType.CUBE_ANIMAL:
                    var animal = cmdSetHotbarSlot.Data.Animal;
                    evt.contentType = "animal";
                    evt.animalName_opt = animal.Name;
                    evt.animalAssetId_opt = animal.ID.ToString();
                    break;
                case ylands.HotbarSlotContentType.CUBE_SPAWN_CHAIN_LINK:
                    var link = cmdSetHotbarSlot.Data.Link;
                    evt.contentType = "entity";
                    evt.entityName_opt = link.Prototype.Name;
                    evt.entityAssetId_opt = link.Prototype.ID.ToString();
                    // The visual id is the variant's prefab index, sent as a string.
                    evt.visualId_opt = cmdSetHotbarSlot.Data.Variant.PrefabIndex.ToString();
                    break;
                case ylands.HotbarSlotContentType.ITEM:
                    evt.contentType = "item";
                    var item = ExtractItemInfo(cmdSetHotbarSlot.Data.Item);
                    evt.itemAssetId_opt = item.itemAssetId.ToString();
                    evt.itemName_opt = item.itemName;
                    break;
                case ylands.HotbarSlotContentType.RECIPE:
                    evt.contentType = "recipe";
                    break;
                // Enum values without their own case fall through to "empty" together with EMPTY.
                case ylands.HotbarSlotContentType.EMPTY:
                default:
                    evt.contentType = "empty";
                    break;
            }
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// Resolves the item reference against the world before reporting. If the lookup yields null,
    /// ExtractItemInfo sends the placeholder record.
    /// </summary>
    public static void ReportBreakdownItem_PreExecute(ylands.CmdBreakdownItem cmdBreakdown)
    {
        if (IsCollectionEnabled)
        {
            var item = cmdBreakdown.ItemRef.GetYItem(ylands.g.World);
            var itemInfo = ExtractItemInfo(item);
            var evt = new Analytics_DeltaDNA.EvtBreakDownItem();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.itemAssetId = itemInfo.itemAssetId.ToString();
            evt.itemName = itemInfo.itemName;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    public static void ReportExtractItem_PreExecute(ylands.CmdExtractItemIngredients cmdExtract)
    {
        if (IsCollectionEnabled)
        {
            var item = cmdExtract.ItemRef.GetYItem(ylands.g.World);
            var itemInfo = ExtractItemInfo(item);
            var evt = new Analytics_DeltaDNA.EvtExtractItem();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.itemAssetId = itemInfo.itemAssetId.ToString();
            evt.itemName = itemInfo.itemName;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// The recipe id is sent as text, and its display name is looked up in the database.
    /// </summary>
    public static void ReportCrafting_PreExecute(ylands.CmdCraft cmdCraft)
    {
        if (IsCollectionEnabled)
        {
            var evt = new Analytics_DeltaDNA.EvtCraftInstant();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.recipeAssetId = cmdCraft.RecipeId.ToString();
            evt.recipeName = ylands.g.DB.GetRecipe(cmdCraft.RecipeId).Name;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// Finds the workstation entity through the world's workstation simulation by indexing
    /// InWorldModules with the command's module key. It then reports that entity's prototype id and
    /// name with the recipe.
    /// </summary>
    public static void ReportWorkstationCrafting(ylands.CmdWorkstationStartJob cmdWorkstationCraft)
    {
        if (IsCollectionEnabled)
        {
            var workstation = ylands.g.World._workstationSimulation.InWorldModules[cmdWorkstationCraft.Module].Entity;
            var workstationInfo = ExtractEntityInfo(workstation);
            var evt = new Analytics_DeltaDNA.EvtCraftWorkstation();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.recipeAssetId = cmdWorkstationCraft.Recipe.ToString();
            evt.recipeName = ylands.g.DB.GetRecipe(cmdWorkstationCraft.Recipe).Name;
            evt.workstationId = workstationInfo.entityAssetId.ToString();
            evt.workstationName = workstationInfo.entityName;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// An empty ItemRef marks an unequip, and the item currently in the slot is read and reported.
    /// Otherwise the referenced item is reported as being equipped. The slot is sent by its
    /// ToString form, so renaming slot values changes the reported text.
    /// </summary>
    public static void ReportEquip_PreExecute(ylands.CmdEquip cmdEquip)
    {
        if (IsCollectionEnabled)
        {
            if (cmdEquip.ItemRef.IsEmpty)
            {
                var unequipped = cmdEquip.Issuer.GetEquippedItem(cmdEquip.Slot);
                var unequippedInfo = ExtractItemInfo(unequipped);
                var evt = new Analytics_DeltaDNA.EvtUnequip();
                evt.isMultiplayer = IsMultiplayer();
                evt.timeSinceFirstRun = GetTimeSinceFirstRun();
                evt.equipSlot = cmdEquip.Slot.ToString();
                evt.itemName = unequippedInfo.itemName;
                evt.itemAssetId = unequippedInfo.itemAssetId.ToString();
                evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
                evt.Send();
            }
            else
            {
                var toEquip = cmdEquip.ItemRef.GetYItem(ylands.g.World);
                var toEquipInfo = ExtractItemInfo(toEquip);
                var evt = new Analytics_DeltaDNA.EvtEquip();
                evt.isMultiplayer = IsMultiplayer();
                evt.timeSinceFirstRun = GetTimeSinceFirstRun();
                evt.equipSlot = cmdEquip.Slot.ToString();
                evt.itemName = toEquipInfo.itemName;
                evt.itemAssetId = toEquipInfo.itemAssetId.ToString();
                evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
                evt.Send();
            }
        }
    }

    /// <summary>
    /// Carries no details of what was taken back; only the shared fields are sent.
    /// </summary>
    public static void ReportTakeback_PreExecute(ylands.CmdTakeback cmdTakeback)
    {
        if (IsCollectionEnabled)
        {
            var evt = new Analytics_DeltaDNA.EvtTakeBack();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// Member names are sent as text via ToString, so renaming QUIT, BUY or EXTEND changes the
    /// reported values.
    /// </summary>
    public enum TrialMenuSelection
    {
        QUIT,
        BUY,
        EXTEND,
    }

    /// <summary>
    /// Unlike most events here, this one receives version, time and selection through its
    /// constructor rather than field assignments.
    /// </summary>
    public static void ReportTrialMenuSelection(TrialMenuSelection selection)
    {
        if (IsCollectionEnabled)
        {
            var timeSinceInitialRun = GetTimeSinceFirstRun();
            var evt = new Analytics_DeltaDNA.EvtTrialMenuSelection(ylands.GameVersion.CurrentCompleteVersionString, timeSinceInitialRun, selection.ToString());
            evt.Send();
        }
    }

    /// <summary>
    /// Blueprint placement is always flagged as not in grid, and its size is reported as the number
    /// of structure pieces in the blueprint.
    /// </summary>
    public static void ReportPlaceBlueprint_PreExecute(ylands.CmdPlaceBlueprint cmdPlace)
    {
        if (IsCollectionEnabled)
        {
            var blueprint = cmdPlace.Blueprint;

            var evt = new Analytics_DeltaDNA.EvtPlaceBlueprint();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.isInGrid = false;
            evt.buildingBlockCount = blueprint.StructurePieces.Count;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// ExtractPayload decodes the command's payload type and two payload values into a prototype,
    /// an optional item and a variant. The prototype supplies the reported id and name.
    /// </summary>
    public static void ReportPlaceItem_PreExecute(ylands.CmdPlace cmdPlace)
    {
        if (IsCollectionEnabled)
        {
            ylands.Item item;
            ylands.EntityPrototype proto;
            ylands.EntityVariantDescriptor variant;
            ylands.CmdPlace.ExtractPayload(cmdPlace.PayloadType, cmdPlace.Payload1, cmdPlace.Payload2, out proto, out item, out variant);

            var evt = new Analytics_DeltaDNA.EvtPlaceItem();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            // A placement counts as coming from the creator when no item backs it or the item has
            // infinite use.
            evt.isFromCreator = item == null || item.InfiniteUse;
            evt.isInGrid = true;
            evt.itemAssetId = proto.ID.ToString();
            evt.itemName = proto.Name;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    public static void ReportItemDropped_PreExecute(ylands.CmdDrop cmdDrop)
    {
        if (IsCollectionEnabled)
        {
            var item = cmdDrop.ItemRef.GetYItem(ylands.g.World);
            var itemInfo = ExtractItemInfo(item);
            var evt = new Analytics_DeltaDNA.EvtDropItem();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.itemAssetId = itemInfo.itemAssetId.ToString();
            evt.itemName = itemInfo.itemName;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// The animal prototype is looked up in the database by the command's id, and its ID and name
    /// are reported.
    /// </summary>
    public static void ReportAnimalPlaced_PreExecute(ylands.CmdPlaceAnimal cmdPlaceAnimal)
    {
        if (IsCollectionEnabled)
        {
            var animalProto = ylands.g.DB.GetEntity(cmdPlaceAnimal.AnimalId);

            var evt = new Analytics_DeltaDNA.EvtPlaceAnimal();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.animalAssetId = animalProto.ID.ToString();
            evt.animalName = animalProto.Name;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// The spawn chain prototype is looked up and its link picked by LinkIndex. The event carries
    /// the link's id, its prototype's name, the visual index and the chain's asset id.
    /// </summary>
    public static void ReportSpawnChainLinkPlaced_PreExecute(ylands.CmdPlaceScLink cmdPlaceChainLink)
    {
        if (IsCollectionEnabled)
        {
            var scProto = ylands.g.DB.GetSC(cmdPlaceChainLink.SpawnChain);
            var linkProto = scProto.Links[cmdPlaceChainLink.LinkIndex];

            var evt = new Analytics_DeltaDNA.EvtPlaceObject();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.entityName = linkProto.Prototype.Name;
            evt.linkId = linkProto.ID;
            evt.spawnChainAssetId = scProto.ID.ToString();
            evt.visualIndex = cmdPlaceChainLink.Visual;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// Action type, shape and material arrive as text and pass through unchanged. The radius is
    /// rounded to an int, e.g. 2.5 becomes 2 and 3.5 becomes 4.
    /// </summary>
    public static void ReportTerraformAction(string actionType, string shape, float radius, string contextMat)
    {
        if (IsCollectionEnabled)
        {
            var evt = new Analytics_DeltaDNA.EvtTerraformAction();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.contextMaterial = contextMat;
            evt.radius = Mathf.RoundToInt(radius);
            evt.shape = shape;
            evt.actionType = actionType;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// The zone is identified in the event by its name alone, alongside the shared fields.
    /// </summary>
    public static void ReportPlayerInZone(ylands.Player player, ylands.Yuid zoneGUID, string zoneName)
    {
        if (IsCollectionEnabled)
        {
            var evt = new Analytics_DeltaDNA.EvtPlayerInZone();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.zoneName = zoneName;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// Killer details come from ExtractKillerInfo. With no killer, the name is null and the weapon
    /// record is an ItemInfo constructed without any field set here, whose asset id is still
    /// rendered with ToString.
    /// </summary>
    public static void ReportAnimalDeath(ylands.Animal animal, ylands.Entity killer)
    {
        if (IsCollectionEnabled)
        {
            int killerGuid;
            string killerName;
            Analytics_DeltaDNA.ItemInfo weaponInfo;
            ExtractKillerInfo(killer, out killerName, out killerGuid, out weaponInfo);
            var entityInfo = ExtractEntityInfo(animal);

            var evt = new Analytics_DeltaDNA.EvtAnimalDeath();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.entityName = entityInfo.entityName;
            evt.entityAssetId = entityInfo.entityAssetId.ToString();
            evt.killerName_opt = killerName;
            evt.weaponAssetId_opt = weaponInfo.itemAssetId.ToString();
            evt.weaponName_opt = weaponInfo.itemName;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// Same reporting as ReportAnimalDeath for any entity. A killer that is not a Player yields a
    /// weapon record with nothing filled in here.
    /// </summary>
    public static void ReportStaticEntityDeath(ylands.Entity entitiy, ylands.Entity killer)
    {
        if (IsCollectionEnabled)
        {
            int killerGuid;
            string killerName;
            Analytics_DeltaDNA.ItemInfo weaponInfo;
            ExtractKillerInfo(killer, out killerName, out killerGuid, out weaponInfo);

            var entityInfo = ExtractEntityInfo(entitiy);

            var evt = new Analytics_DeltaDNA.EvtEntityDeath();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.entityName = entityInfo.entityName;
            evt.entityAssetId = entityInfo.entityAssetId.ToString();
            evt.killerName_opt = killerName;
            evt.weaponAssetId_opt = weaponInfo.itemAssetId.ToString();
            evt.weaponName_opt = weaponInfo.itemName;
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// Reads the player's last recorded death cause. An attacker that does not resolve is named
    /// "Unknown", and if the weapon lookup returns null the placeholder record is sent. The cause
    /// type is sent by its ToString form.
    /// </summary>
    public static void ReportPlayerDeath(ylands.Player player)
    {
        if (IsCollectionEnabled)
        {
            var cause = player.LastDieCause;
            var killer = ylands.g.World.GetEntity(cause.attacker);
            var killerName = killer != null ? killer.Name : "Unknown";
            var weapon = ExtractItemInfo(ylands.g.World.GetItem(cause.weapon));
            var entityInfo = ExtractEntityInfo(player);

            var evt = new Analytics_DeltaDNA.EvtPlayerDeath();
            evt.isMultiplayer = IsMultiplayer();
            evt.timeSinceFirstRun = GetTimeSinceFirstRun();
            evt.entityName = entityInfo.entityName;
            evt.entityAssetId = entityInfo.entityAssetId.ToString();
            evt.killerName = killerName;
            evt.deathCause = cause.causeType.ToString();
            evt.weaponName_opt = weapon.itemName.ToString();
            evt.weaponAssetId_opt = weapon.itemAssetId.ToString();
            evt.clientVersion = ylands.GameVersion.CurrentCompleteVersionString;
            evt.Send();
        }
    }

    /// <summary>
    /// A null killer gives a null name and guid 0. The weapon is the active item only when the
    /// killer is a Player, so a Player with an empty hand yields the "INTERNAL_HAND" placeholder.
    /// </summary>
    private static void ExtractKillerInfo(ylands.Entity killer, out string name, out int guid, out Analytics_DeltaDNA.ItemInfo weapon)
    {
        name = killer != null ? killer.Name : null;
        guid = killer != null ? (int)killer.Uid.Value : 0;
        weapon = killer is ylands.Player ? ExtractItemInfo((killer as ylands.Player).ActiveItem) : new Analytics_DeltaDNA.ItemInfo();
    }

    /// <summary>
    /// Copies the player's uid cast to int, name and selrovel id into a PlayerInfo.
    /// </summary>
    private static Analytics_DeltaDNA.PlayerInfo ExtractPlayerInfo(ylands.Player player)
    {
        return new Analytics_DeltaDNA.PlayerInfo()
        {
            playerGuid = (int)player.Uid.Value,
            playerName = player.Name,
            playerSelrovelId = player.SelrovelID,
        };
    }

    /// <summary>
    /// A null item maps to itemGuid 0, asset id 0 and the name "INTERNAL_HAND", so empty-handed
    /// actions still produce a complete record. Otherwise the instance uid and prototype id are
    /// cast to int.
    /// </summary>
    private static Analytics_DeltaDNA.ItemInfo ExtractItemInfo(ylands.Item item)
    {
        if (item != null)
        {
            return new Analytics_DeltaDNA.ItemInfo()
            {
                itemGuid = (int)item.Uid.Value,
                itemName = item.Name,
                itemAssetId = (int)item.Prototype.ID,
            };
        }
        else
        {
            return new Analytics_DeltaDNA.ItemInfo()
            {
                itemGuid = 0,
                itemName = "INTERNAL_HAND",
                itemAssetId = 0,
            };
        }
    }

    /// <summary>
    /// Copies the action's id cast to int and its name into an ActionInfo.
    /// </summary>
    private static Analytics_DeltaDNA.ActionInfo ExtractActionInfo(ylands.YAction action)
    {
        return new Analytics_DeltaDNA.ActionInfo()
        {
            actionId = (int)action.ID,
            actionName = action.Name,
        };
    }

    /// <summary>
    /// Prototype overload: with no item instance there is no uid, so itemGuid is 0. It expects a
    /// non-null prototype.
    /// </summary>
    private static Analytics_DeltaDNA.ItemInfo ExtractItemInfo(ylands.ItemPrototype item)
    {
        return new Analytics_DeltaDNA.ItemInfo()
        {
            itemGuid = 0,
            itemName = item.Name,
            itemAssetId = (int)item.ID,
        };
    }

    /// <summary>
    /// A null entity maps to zero ids and an empty name, so callers can pass the result of a failed
    /// world lookup straight in.
    /// </summary>
    private static Analytics_DeltaDNA.EntityInfo ExtractEntityInfo(ylands.Entity entity)
    {
        if (entity != null)
        {
            return new Analytics_DeltaDNA.EntityInfo()
            {
                entityGuid = (int)entity.Uid.Value,
                entityName = entity.Name,
                entityAssetId = (int)entity.Prototype.ID,
            };
        }
        else
        {
            return new Analytics_DeltaDNA.EntityInfo()
            {
                entityGuid = 0,
                entityName = string.Empty,
                entityAssetId = 0,
            };
        }
    }

    /// <summary>
    /// On a dedicated server the string is empty; otherwise it is built from the current quality
    /// config, screen and system info.
    /// </summary>
    private static string CreateCompactGfxConfigString()
    {
        if (ylands.g.IsDedicatedServer)
        {
            return string.Empty;
        }
        // Placeholders do not follow argument order. {7} is the graphics device name, {8} the CPU
        // type, {9} system memory and {10}, printed after "gfxmem:", graphics memory, so adding an
        // argument means rechecking every index. With no ambient occlusion mode set, the output
        // contains "ao:NONE".
        return string.Format(
             "far:{0} details:{1} shadows:{2} resScale:{3} resolution:{4}x{5} ao:{6} graphics:{7} gfxmem:{10} cpu:{8} mem:{9}",
             ylands.GfxQualityConfig.Current.RelativeFarPlaneDistance,
             ylands.GfxQualityConfig.Current.LevelOfDetailLevel,
             ylands.GfxQualityConfig.Current.ShadowQualityLevel,
             ylands.CvarGfxScreenResolutionScale.Value,
             UnityEngine.Screen.currentResolution.width,
             UnityEngine.Screen.currentResolution.height,
             ylands.GfxQualityConfig.Current.AmbientOcclusionMode.HasValue
               ? ylands.GfxQualityConfig.Current.AmbientOcclusionMode.Value.ToString()
               : "NONE",
             UnityEngine.SystemInfo.graphicsDeviceName,
             UnityEngine.SystemInfo.processorType,
             UnityEngine.SystemInfo.systemMemorySize,
             UnityEngine.SystemInfo.graphicsMemorySize);
    }

    /// <summary>
    /// Guards OneTimeInitialize so the change listener is added only once.
    /// </summary>
    static bool _oneTimeInitialized = false;
}
