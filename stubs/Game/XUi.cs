// Stand-in for the game (not the game itself): the player UI, its windows and controllers built from
// the game's own windows plus the mods' XUi appends, the radial menu, the timer and the character
// window with its preview. The host part presses, holds and selects; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

public delegate void XUiEvent_OnPressEventHandler(XUiController _sender, int _mouseButton);

public delegate void XUiEvent_OnHeldHandler(XUiController _sender, XUiController.EHoldType _event, float _holdDuration, float _timedEventDuration);

public class XUiView
{
    public bool Enabled = true;
    public bool IsVisible = true;
}

public class XUiV_Button : XUiView
{
}

public class XUiV_Texture : XUiView
{
    public Material Material;
}

public class XUiController
{
    public enum EHoldType
    {
        Holding,
        HoldEnd,
    }

    public string id;
    public XUi xui;
    public XUiController parent;
    public List<XUiController> children = new List<XUiController>();
    public bool IsDirty;
    protected XUiView viewComponent = new XUiView();

    public event XUiEvent_OnPressEventHandler OnPress;
    public event XUiEvent_OnHeldHandler OnHold;

    public XUiView ViewComponent => viewComponent;

    public virtual void Init()
    {
        children.ForEach(c => c.Init());
    }

    public virtual void Update(float _dt)
    {
        children.ToList().ForEach(c => c.Update(_dt));
    }

    public virtual void OnOpen()
    {
        viewComponent.IsVisible = true;
    }

    public virtual void OnClose()
    {
        viewComponent.IsVisible = false;
    }

    public void RefreshBindings(bool _forceAll = false)
    {
        IsDirty = false;
    }

    public XUiController GetChildById(string _id)
    {
        return Descendants().FirstOrDefault(c => c.id == _id);
    }

    public T GetChildByType<T>() where T : XUiController
    {
        return Descendants().OfType<T>().FirstOrDefault();
    }

    public T[] GetChildrenByType<T>(List<T> _list = null) where T : XUiController
    {
        return Descendants().OfType<T>().ToArray();
    }

    private IEnumerable<XUiController> Descendants()
    {
        return children.SelectMany(c => new[] { c }.Concat(c.Descendants()));
    }

    /// <summary>The host part's click: a button whose view is enabled raises OnPress.</summary>
    public void Press(int _mouseButton = 0)
    {
        if (viewComponent is XUiV_Button && viewComponent.Enabled)
        {
            OnPress?.Invoke(this, _mouseButton);
        }
    }

    /// <summary>The host part's hold, and its end.</summary>
    public void Hold(EHoldType _event, float _duration = 0f)
    {
        OnHold?.Invoke(this, _event, _duration, 0f);
    }

    internal void Add(XUiController _child)
    {
        _child.parent = this;
        _child.xui = xui;
        children.Add(_child);
    }

    /// <summary>An XUi element: its controller ("Name[, Assembly]" gives XUiC_Name), its id and its view.</summary>
    internal static XUiController Build(XElement _element, XUi _xui)
    {
        string controllerName = (string)_element.Attribute("controller");
        XUiController controller = controllerName == null ? new XUiController()
            : (XUiController)Activator.CreateInstance(ModManager.FindType("XUiC_" + controllerName.Split(',')[0].Trim()));
        controller.xui = _xui;
        controller.id = (string)_element.Attribute("id");
        controller.viewComponent = _element.Name.LocalName == "button" ? new XUiV_Button() : _element.Name.LocalName == "texture" ? new XUiV_Texture() : new XUiView();
        foreach (XElement child in _element.Elements())
        {
            controller.Add(Build(child, _xui));
        }
        return controller;
    }
}

public class XUi
{
    public LocalPlayerUI playerUI;
    public Dictionary<string, XUiController> windows = new Dictionary<string, XUiController>();

    public XUiC_Radial RadialWindow => (XUiC_Radial)windows["radial"];

    /// <summary>The game's own windows plus the mods' appends; then Init on each window.</summary>
    internal XUi(LocalPlayerUI _playerUI)
    {
        playerUI = _playerUI;
        windows["character"] = new XUiC_CharacterFrameWindow { xui = this };
        windows["radial"] = new XUiC_Radial { xui = this };
        windows["timer"] = new XUiController { xui = this };
        windows["timer"].Add(new XUiC_Timer());
        foreach ((string window, XElement element) in ModManager.XUiAppends)
        {
            windows[window].Add(XUiController.Build(element, this));
        }
        foreach (XUiController window in windows.Values)
        {
            window.Init();
        }
    }

    public T GetChildByType<T>() where T : XUiController
    {
        return windows.Values.Select(w => w as T ?? w.GetChildByType<T>()).FirstOrDefault(c => c != null);
    }

    internal void Update(float _dt)
    {
        foreach (KeyValuePair<string, XUiController> window in windows.ToList())
        {
            if (playerUI.windowManager.IsWindowOpen(window.Key))
            {
                window.Value.Update(_dt);
            }
        }
    }
}

public class LocalPlayerUI : MonoBehaviour
{
    public EntityPlayerLocal entityPlayer;
    public XUi xui;
    public GUIWindowManager windowManager;

    internal void Init(EntityPlayerLocal _player)
    {
        entityPlayer = _player;
        windowManager = new GUIWindowManager { playerUI = this };
        xui = new XUi(this);
    }

    private void Update()
    {
        xui.Update(Time.deltaTime);
    }
}

public class GUIWindowManager
{
    public LocalPlayerUI playerUI;
    private readonly HashSet<string> open = new HashSet<string>();

    public void Open(string _windowName, bool _bModal, bool _bIsNotEscClosable = false, bool _bCloseAllOpenWindows = true)
    {
        if (open.Add(_windowName) && playerUI.xui.windows.TryGetValue(_windowName, out XUiController window))
        {
            window.OnOpen();
        }
    }

    public void Close(string _windowName)
    {
        if (open.Remove(_windowName) && playerUI.xui.windows.TryGetValue(_windowName, out XUiController window))
        {
            window.OnClose();
        }
    }

    public void CloseAllOpenWindows()
    {
        open.ToList().ForEach(Close);
    }

    public bool IsWindowOpen(string _windowName)
    {
        return open.Contains(_windowName);
    }
}

public class XUiC_WindowSelector : XUiController
{
    public static void OpenSelectorAndWindow(EntityPlayerLocal _localPlayer, string _selectedPage)
    {
        _localPlayer.PlayerUI.windowManager.Open(_selectedPage, true);
    }
}

public class TimerEventData
{
}

public class XUiC_Timer : XUiController
{
    public float timeLeft;

    public void SetTimer(float _time, TimerEventData _eventData, float _initialTime = -1f, string _text = "")
    {
        timeLeft = _time;
    }

    public override void Update(float _dt)
    {
        base.Update(_dt);
        timeLeft -= _dt;
    }
}

public class XUiC_RadialEntry : XUiController
{
    public int CommandIndex;
    public string SelectionText;
}

public class XUiC_Radial : XUiController
{
    public delegate void CommandHandlerDelegate(XUiC_Radial _sender, int _commandIndex, RadialContextAbs _context);

    public delegate bool RadialStillValidDelegate(XUiC_Radial _sender, RadialContextAbs _context);

    public abstract class RadialContextAbs
    {
    }

    private static readonly string[] StockWindows = { "crafting", "character", "map", "skills", "quests", "journal", "players", "creative" };

    public int selectedIndex = -1;
    public List<XUiC_RadialEntry> menuItem = new List<XUiC_RadialEntry>();
    public CommandHandlerDelegate commandHandler;
    public RadialContextAbs context;

    public bool IsOpen => xui.playerUI.windowManager.IsWindowOpen("radial");

    /// <summary>Opens the radial with its menu data.</summary>
    public void Open()
    {
        xui.playerUI.windowManager.Open("radial", false);
        selectedIndex = -1;
        SetupMenuData();
    }

    /// <summary>The stock menu: one entry per window, creative only when enabled; each opens its window.</summary>
    public void SetupMenuData()
    {
        ResetRadialEntries();
        bool creative = GameStats.GetBool(EnumGameStats.IsCreativeMenuEnabled) || GamePrefs.GetBool(EnumGamePrefs.DebugMenuEnabled);
        for (int i = 0; i < (creative ? StockWindows.Length : StockWindows.Length - 1); i++)
        {
            CreateRadialEntry(i, "ui_game_symbol_" + StockWindows[i], "UIAtlas", "", Localization.Get("xuiWP" + StockWindows[i]), false);
        }
        SetCommonData(GUI_2.UIUtils.ButtonIcon.RadialMenu, (_sender, _commandIndex, _context) => XUiC_WindowSelector.OpenSelectorAndWindow(xui.playerUI.entityPlayer, StockWindows[_commandIndex]));
    }

    public void ResetRadialEntries()
    {
        menuItem.Clear();
    }

    public void CreateRadialEntry(int _commandIdx, string _icon, string _atlas = "UIAtlas", string _text = "", string _selectionText = "", bool _highlighted = false)
    {
        menuItem.Add(new XUiC_RadialEntry { CommandIndex = _commandIdx, SelectionText = _selectionText });
    }

    public void SetCommonData(GUI_2.UIUtils.ButtonIcon _controllerButtonForSelect, CommandHandlerDelegate _commandHandler, RadialContextAbs _context = null, int _preSelectedCommandIndex = -1, bool _hasSpecialActionPriorToRadialVisibility = false, RadialStillValidDelegate _radialValidityCallback = null)
    {
        commandHandler = _commandHandler;
        context = _context;
    }

    public override void Update(float _dt)
    {
        base.Update(_dt);
    }

    /// <summary>The host part's choice: the radial closes and runs the entry's command.</summary>
    public void SelectEntry(int _index)
    {
        selectedIndex = _index;
        xui.playerUI.windowManager.Close("radial");
        commandHandler(this, menuItem[_index].CommandIndex, context);
    }
}

public class RenderTextureSystem
{
    public GameObject ParentGO = new GameObject("RenderTextureSystem");
    public GameObject TargetGO;

    /// <summary>Takes the target itself as the preview and puts it 3 in front of the preview camera.</summary>
    public void SetTargetNoCopy(GameObject _target, Vector3 _targetRelPos, bool _bFocus, float _orthoSize)
    {
        TargetGO = _target;
        _target.transform.SetParent(ParentGO.transform, false);
        _target.transform.localPosition = Vector3.forward * 3f;
    }
}

public class XUiC_CharacterFrameWindow : XUiController
{
    public RenderTextureSystem renderTextureSystem;

    public override void OnOpen()
    {
        base.OnOpen();
        renderTextureSystem = new RenderTextureSystem();
        MakePreview();
    }

    public override void OnClose()
    {
        base.OnClose();
        UnityEngine.Object.Destroy(renderTextureSystem.ParentGO);
    }

    /// <summary>The stock preview: a copy of the player's UMA body.</summary>
    public void MakePreview()
    {
        GameObject body = UnityEngine.Object.Instantiate(xui.playerUI.entityPlayer.emodel.modelTransform.gameObject);
        renderTextureSystem.SetTargetNoCopy(body, Vector3.zero, false, 1f);
    }
}

namespace GUI_2
{
    public static class UIUtils
    {
        public enum ButtonIcon
        {
            RadialMenu,
            X,
        }
    }
}
