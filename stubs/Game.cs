// Stand-in for the game's own code (its Assembly-CSharp, DunGen and the network behaviour of
// Unity.Netcode), which can't be had here. Each method the plug-in patches has a plain body doing
// what the game does with the fields the patches read or write; patched methods are never inlined.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Unity.Netcode
{
    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>
        /// IsOwner is a plain settable flag in this stub; in Unity Netcode it can't be set from
        /// outside and follows the network object's owner.
        /// </summary>
        public bool IsOwner { get; set; }
    }
}

namespace DunGen
{
    public class DungeonGenerator
    {
        public float LengthMultiplier = 1f;

        /// <summary>DunGen lays out the tiles here; the stand-in lays out none.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Generate() { }
    }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : Unity.Netcode.NetworkBehaviour
    {
        public bool isPlayerControlled, isPlayerDead, isInsideFactory, isInHangarShipRoom;
        public bool isClimbingLadder, inSpecialInteractAnimation, inTerminalMenu, isTypingChat;
        public bool twoHanded, isHoldingObject, criticallyInjured, bleedingHeavily;
        public int health = 100;
        public float grabDistance = 3f;
        public Vector2 moveInputVector;
        public InteractTrigger hoveringOverTrigger, currentTriggerInAnimationWith;
        public TextMeshProUGUI cursorTip;
        public PlayerActions playerActions = new PlayerActions();
        public CharacterController thisController;
        public Transform thisPlayerBody;
        public Camera gameplayCamera;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update()
        {
            if (IsOwner && isPlayerControlled) SetHoverTipAndCurrentInteractTrigger();
        }

        /// <summary>Looks ahead for an interact trigger within reach and shows its tip.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetHoverTipAndCurrentInteractTrigger()
        {
            hoveringOverTrigger = null;
            if (Physics.Raycast(transform.position + Vector3.up, transform.forward, out RaycastHit hit, grabDistance, -1))
            {
                InteractTrigger trigger = hit.collider.GetComponent<InteractTrigger>();
                if (trigger != null && trigger.interactable) hoveringOverTrigger = trigger;
            }
            if (cursorTip != null)
            {
                cursorTip.text = hoveringOverTrigger == null ? "" : twoHanded && !hoveringOverTrigger.twoHandedItemAllowed ? "[Hands full]" : hoveringOverTrigger.hoverTip;
            }
        }

        /// <summary>The interact key: a trigger that is not held is used at once.</summary>
        public void Interact_performed()
        {
            if (hoveringOverTrigger != null && !hoveringOverTrigger.holdInteraction) hoveringOverTrigger.Interact(thisPlayerBody);
        }

        public void CancelSpecialTriggerAnimations()
        {
            isClimbingLadder = false;
            currentTriggerInAnimationWith = null;
        }
    }
}

public class PlayerActions
{
    public MovementActions Movement = new MovementActions();
    public class MovementActions
    {
        public InputAction Jump = new InputAction();
    }
}

public class InteractTrigger : MonoBehaviour
{
    public string hoverTip;
    public bool interactable = true, isLadder, holdInteraction, specialCharacterAnimation, isPlayingSpecialAnimation;
    public bool twoHandedItemAllowed, oneHandedItemAllowed = true;

    /// <summary>Refuses a player whose hands hold what the trigger doesn't allow; a ladder puts the player on it.</summary>
    public void Interact(Transform playerTransform)
    {
        PlayerControllerB player = playerTransform.GetComponent<PlayerControllerB>();
        if (!interactable || player == null || (player.twoHanded && !twoHandedItemAllowed) || (player.isHoldingObject && !oneHandedItemAllowed)) return;
        if (isLadder)
        {
            player.isClimbingLadder = true;
            player.currentTriggerInAnimationWith = this;
        }
    }
}

public class EntranceTeleport : MonoBehaviour
{
    public bool isEntranceToBuilding;
    public int entranceId;
    public Transform entrancePoint;
}

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText, subText;
    public int nodeType, minRange, maxRange;
    public bool requiresLineOfSight;
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;
    private void Awake() => Instance = this;
}

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance;
    public GameObject HUDContainer;
    public int healthShown = 100;
    private float playerPingingScan;
    private List<ScanNodeProperties> nodesOnScreen = new List<ScanNodeProperties>();
    private void Awake() => Instance = this;

    /// <summary>The scan key.</summary>
    public void PingScan_performed() => playerPingingScan = 0.3f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (playerPingingScan > 0f)
        {
            AssignNewNodes(GameNetworkManager.Instance.localPlayerController);
            playerPingingScan -= Time.deltaTime;
        }
    }

    /// <summary>A node is not visible out of its range or behind the player.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool NodeIsNotVisible(ScanNodeProperties node, int elementIndex)
    {
        Transform player = GameNetworkManager.Instance.localPlayerController.transform;
        Vector3 toNode = node.transform.position - player.position;
        return toNode.magnitude > node.maxRange || toNode.magnitude < node.minRange || Vector3.Dot(player.forward, toNode) < 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AssignNewNodes(PlayerControllerB playerScript)
    {
        nodesOnScreen.Clear();
        ScanNodeProperties[] nodes = FindObjectsOfType<ScanNodeProperties>();
        for (int i = 0; i < nodes.Length; i++)
        {
            if (!NodeIsNotVisible(nodes[i], i)) nodesOnScreen.Add(nodes[i]);
        }
    }

    public void UpdateHealthUI(int health, bool hurtPlayer = true) => healthShown = health;
}

public class SelectableLevel
{
    public string PlanetName;
    public float factorySizeMultiplier = 1f;
    public List<SpawnableItemWithRarity> spawnableScrap = new List<SpawnableItemWithRarity>();
    public List<SpawnableEnemyWithRarity> Enemies = new List<SpawnableEnemyWithRarity>();
    public List<SpawnableEnemyWithRarity> OutsideEnemies = new List<SpawnableEnemyWithRarity>();
    public List<SpawnableEnemyWithRarity> DaytimeEnemies = new List<SpawnableEnemyWithRarity>();
}

public class ItemGroup
{
    public string itemSpawnTypeName;
}

public class Item
{
    public string itemName;
    public bool isScrap;
    public List<ItemGroup> spawnPositionTypes = new List<ItemGroup>();
}

public class SpawnableItemWithRarity
{
    public Item spawnableItem;
    public int rarity;
}

public class EnemyType
{
    public string enemyName;
}

public class SpawnableEnemyWithRarity
{
    public EnemyType enemyType;
    public int rarity;
}

public class GrabbableObject : MonoBehaviour
{
    public Item itemProperties;
    public bool isInShipRoom;
}

public class RoundManager : MonoBehaviour
{
    public static RoundManager Instance;
    public SelectableLevel currentLevel;
    public float mapSizeMultiplier = 1f;
    public DunGen.DungeonGenerator dungeonGenerator = new DunGen.DungeonGenerator();
    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadNewLevel(int randomSeed, SelectableLevel newLevel)
    {
        currentLevel = newLevel;
        GenerateNewFloor();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateNewFloor()
    {
        dungeonGenerator.LengthMultiplier = currentLevel.factorySizeMultiplier * mapSizeMultiplier;
        dungeonGenerator.Generate();
        GeneratedFloorPostProcessing();
    }

    /// <summary>The game spawns the floor's props here; the stand-in has none to spawn.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GeneratedFloorPostProcessing() { }

    /// <summary>Scrap is lost when all players are dead or everything goes; items outside the ship always are.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DespawnPropsAtEndOfRound(bool despawnAllItems = false)
    {
        foreach (GrabbableObject item in FindObjectsOfType<GrabbableObject>())
        {
            if (!item.isInShipRoom || (item.itemProperties.isScrap && (despawnAllItems || StartOfRound.Instance.allPlayersDead)))
            {
                Destroy(item.gameObject);
            }
        }
    }

    public static Vector3 FindMainEntrancePosition(bool getTeleportPosition = false, bool getOutsideEntrance = false)
    {
        foreach (EntranceTeleport entrance in FindObjectsOfType<EntranceTeleport>())
        {
            if (entrance.entranceId == 0 && entrance.isEntranceToBuilding == getOutsideEntrance)
            {
                return getTeleportPosition && entrance.entrancePoint != null ? entrance.entrancePoint.position : entrance.transform.position;
            }
        }
        Debug.LogError("Main entrance position could not be found. Returning origin.");
        return Vector3.zero;
    }
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;
    public int collidersAndRoomMaskAndDefault = 1;
    public Camera activeCamera;
    public SelectableLevel[] levels = new SelectableLevel[0];
    public PlayerControllerB[] allPlayerScripts = new PlayerControllerB[0];
    public bool allPlayersDead, inShipPhase;
    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetShipReadyToLand()
    {
        inShipPhase = true;
        allPlayersDead = false;
    }
}

public class Terminal : MonoBehaviour
{
    public TerminalNodesList terminalNodes;
    public bool terminalInUse;

    /// <summary>The game builds the terminal's screen here; the stand-in has none.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void QuitTerminal()
    {
        terminalInUse = false;
        GameNetworkManager.Instance.localPlayerController.inTerminalMenu = false;
    }
}

public class TerminalNodesList
{
    public List<TerminalKeyword> allKeywords = new List<TerminalKeyword>();
}

public class TerminalKeyword
{
    public string word;
    public CompatibleNoun[] compatibleNouns;
}

public class CompatibleNoun
{
    public TerminalKeyword noun;
    public TerminalNode result;
}

public class TerminalNode
{
    public int buyRerouteToMoon = -1, itemCost;
    public CompatibleNoun[] terminalOptions;
}

public class ManualCameraRenderer : MonoBehaviour
{
    public Camera mapCamera;
    public Transform targetedPlayer;

    /// <summary>Follows the targeted player; throws when either is missing, as the game's does.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LateUpdate() => mapCamera.transform.position = targetedPlayer.position + Vector3.up * 100f;
}

public class SpikeRoofTrap : MonoBehaviour
{
    /// <summary>Near an entrance within 7 m; throws when an entrance has no entrance point, as the game's does.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool GetNearEntrance()
    {
        foreach (EntranceTeleport entrance in FindObjectsOfType<EntranceTeleport>())
        {
            if (Vector3.Distance(entrance.entrancePoint.position, transform.position) < 7f) return true;
        }
        return false;
    }
}
