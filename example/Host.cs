// The host's part: a text-mode stand-in for the Unity player. It builds what each scene holds, turns
// a player's commands into the taps they stand for, runs the frames and prints the screen.
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// These popups are made by BuildOutgame and kept so Command can reach them. They stay null
    /// until BuildOutgame has run, and each later run replaces them.
    /// </summary>
    public static UIPopupMail mail;
    public static UIPopupMailViewer viewer;
    public static UIPopupInventory inventory;
    public static UIPopupMultiBoxesRewards rewards;
    public static UIPopupLevelup levelup;
    public static UIPopupAlert alert;

    /// <summary>
    /// The loop bound is inclusive, so seven map scenes are registered, Map_00 through Map_06.
    /// </summary>
    public static void Register()
    {
        SceneManager.builders["Outgame"] = BuildOutgame;
        SceneManager.builders["Ingame"] = BuildIngame;
        for (int i = 0; i <= 6; i++)
        {
            // D2 pads the number to two digits, so i = 3 gives Map_03.
            string map = "Map_" + i.ToString("D2");
            // map is declared inside the loop body, so each lambda captures its own name.
            // Capturing i instead would give every builder its final value 7.
            SceneManager.builders[map] = () => BuildMap(map);
        }
    }

    /// <summary>
    /// Simulated time advances one Player.FrameTime per frame. With a frame time of 0.05, the
    /// default 2 seconds runs about 40 frames, and float accumulation can shift that count by one.
    /// </summary>
    public static void Run(float seconds = 2f)
    {
        for (float t = 0; t < seconds && !Application.quitting; t += Player.FrameTime)
        {
            Player.Frame();
        }
    }

    // Makes an object with a component of type T and fills the component's unset fields.
    public static T Make<T>(string name, Transform parent = null, bool active = true) where T : Component, new()
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        // Every GameObject already has a Transform, so for T = Transform nothing is added, and
        // Make<Transform> makes plain named containers.
        T component = go.GetComponent<T>() ?? go.AddComponent<T>();
        // Filling comes before SetActive, so an object created inactive still has all its child
        // objects wired.
        Fill(component);
        go.SetActive(active);
        return component;
    }

    // Each unset serialized field of a component type gets a new child object named after the field.
    private static void Fill(Component component)
    {
        // The walk goes from the component's own type up through its bases while the type is
        // outside Component's assembly or in UnityEngine.UI. The first other engine type ends it,
        // so game and UI classes get filled and engine base classes do not.
        for (Type type = component.GetType(); type.Assembly != typeof(Component).Assembly || type.Namespace == "UnityEngine.UI"; type = type.BaseType)
        {
            // DeclaredOnly, together with the upward walk, reads each field once and reaches
            // private fields declared on base classes.
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                bool serialized = f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
                // Only null component fields are filled, so a field wired with Set before Fill
                // keeps its object and no duplicate child is made.
                if (serialized && typeof(Component).IsAssignableFrom(f.FieldType) && f.GetValue(component) == null)
                {
                    var child = new GameObject(f.Name);
                    child.transform.SetParent(component.transform, false);
                    // A field that the child's Transform already satisfies, such as Transform or
                    // Component, gets that transform. Any other field type gets a new component of
                    // exactly that type.
                    Component made = f.FieldType.IsInstanceOfType(child.transform) ? child.transform : AddComponent(child, f.FieldType);
                    f.SetValue(component, made);
                    // Recursion fills the new component's own serialized fields, building the
                    // whole child tree.
                    Fill(made);
                }
            }
        }
    }

    private static Component AddComponent(GameObject go, Type type)
    {
        // The component type is only known as a Type here, so AddComponent<T> is bound and invoked
        // through reflection.
        return (Component)typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(go, null);
    }

    /// <summary>
    /// Set writes private fields too, but looks only on the runtime type, so a private field
    /// declared on a base class is not found. An unknown name leaves GetField null, and the call
    /// then throws NullReferenceException.
    /// </summary>
    public static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    public static object Get(object target, string field)
    {
        return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
    }

    private static T Text<T>(string name, Transform parent, string text) where T : Component, new()
    {
        // The added Text is what Screen prints for this object.
        T component = Make<T>(name, parent);
        component.gameObject.AddComponent<Text>().text = text;
        return component;
    }

    // Gives the object of a component field a label, as the scene's art would show it.
    private static void Label(Component component, string field, string text)
    {
        ((Component)Get(component, field)).gameObject.AddComponent<Text>().text = text;
    }

    private static void BuildOutgame()
    {
        // All managers share one object. ServerNetworkManager.Start keeps only the first such
        // object across loads and calls GetComponent<OutLog> on it, so OutLog has to live here
        // too.
        GameObject managers = new GameObject("Managers");
        managers.AddComponent<ServerNetworkManager>();
        managers.AddComponent<WebRequestManager>();
        Set(managers.AddComponent<SoundManager>(), "bgm", managers.AddComponent<AudioSource>());
        managers.AddComponent<SceneChangeManager>();
        managers.AddComponent<RealtimeNetworkManager>();
        managers.AddComponent<PurchaseManager>();
        managers.AddComponent<OneSDKManager>();
        managers.AddComponent<OptionManager>();
        managers.AddComponent<PlayerInfoManager>();
        managers.AddComponent<OutLog>();
        managers.AddComponent<PageOpen>();

        UIManager ui = Make<UIManager>("UI");
        // The name matches OutgameController's ShowCanvas and HideCanvas calls, and the canvas
        // starts hidden.
        Text<Transform>("Loading Canvas", ui.transform, "Loading...").gameObject.SetActive(false);
        // The alert is given to UIManager's alert field, and the static copy serves the ok, cancel
        // and close commands.
        alert = Make<UIPopupAlert>("Alert", ui.transform, false);
        Set(ui, "alert", alert);

        Make<UIViewOutgameMain>("Main View");
        Text<TextLocalization>("Title", null, "").key = "UI.Title";

        rewards = Make<UIPopupMultiBoxesRewards>("Popup Rewards", null, false);
        levelup = Make<UIPopupLevelup>("Popup Levelup", null, false);
        viewer = Make<UIPopupMailViewer>("Popup Mail Viewer", null, false);
        // Fill put every viewer field directly under the viewer. This moves each image under
        // rewardCoinsAndBoxes with its label below it, giving Screen paths such as Popup Mail
        // Viewer/rewardCoinsAndBoxes/imgCoin/textCoin.
        Transform coinRow = (Transform)Get(viewer, "rewardCoinsAndBoxes");
        foreach (string icon in new[] { "Coin", "Box" })
        {
            Transform image = ((Image)Get(viewer, "img" + icon)).transform;
            image.SetParent(coinRow, false);
            ((Text)Get(viewer, "text" + icon)).transform.SetParent(image, false);
        }
        ((Transform)Get(viewer, "heroIconParent")).SetParent((Transform)Get(viewer, "rewardHeroes"), false);

        // ListItemMail finds the Title and Date children by name and the Image and Button on the
        // root, so these names and components have to match.
        GameObject row = new GameObject("List Item Mail");
        row.AddComponent<Image>();
        row.AddComponent<Button>();
        Make<Text>("Title", row.transform);
        Make<Text>("Date", row.transform);
        Resources.Add("UI/List Item Mail", row);
        // The popup is built by hand so that mailViewer and btnContent are set before Fill, which
        // then creates only the remaining fields.
        var mailObject = new GameObject("Popup Mail");
        mail = mailObject.AddComponent<UIPopupMail>();
        mail.mailViewer = viewer;
        mail.spMailRead = Resources.Load<Sprite>("UI/mail_read");
        mail.spMailUnread = Resources.Load<Sprite>("UI/mail_unread");
        Set(mail, "btnContent", Make<Text>("Text", Make<Transform>("Bulk Button", mailObject.transform)));
        Fill(mail);
        ((Text)Get(mail, "imgEmptyHint")).gameObject.AddComponent<TextLocalization>().key = "UI.Mail.Empty";
        mailObject.SetActive(false);

        var heroRow = new GameObject("List Item Hero");
        ListItemHero hero = heroRow.AddComponent<ListItemHero>();
        // selectButtonText is set before Fill so its Text sits under an object named selectButton.
        Set(hero, "selectButtonText", Make<Text>("Text", Make<Transform>("selectButton", heroRow.transform)));
        Fill(hero);
        Label(hero, "newBadge", "NEW");
        Label(hero, "hiddenMark", "hidden");
        Resources.Add("UI/List Item Hero", heroRow);
        var inventoryObject = new GameObject("Popup Inventory");
        inventory = inventoryObject.AddComponent<UIPopupInventory>();
        // tabContents lists the heroes page first and the boxes page second.
        UITab tab = Make<UITab>("Tabs", inventoryObject.transform);
        Transform heroesTab = Make<Transform>("Heroes Tab", tab.transform);
        Transform boxesTab = Make<Transform>("Boxes Tab", tab.transform);
        Set(tab, "tabContents", new[] { heroesTab, boxesTab });
        Set(inventory, "uiTab", tab);
        Set(inventory, "listItemHeroPrefab", heroRow.transform);
        Set(inventory, "listParentTransform", Make<RectTransform>("Hero List", heroesTab));
        RectTransform boxContent = Make<RectTransform>("Box Content", boxesTab);
        Set(inventory, "boxContent", boxContent);
        Set(inventory, "oneBoxButtonText", Make<Text>("One Box Button", boxContent));
        Set(inventory, "multiBoxesOpenButton", Make<RectTransform>("Multi Boxes Button", boxContent));
        // This reads back multiBoxesOpenButton, so that field has to be set first.
        Set(inventory, "multiBoxesButtonText", Make<Text>("Text", (Transform)Get(inventory, "multiBoxesOpenButton")));
        Set(inventory, "popupMultiBoxesRewards", rewards);
        // Fill runs last so it only creates the fields not wired above.
        Fill(inventory);
        Label(inventory, "alertForHeroTab", "(!)");
        Label(inventory, "alertForBoxTab", "(!)");
        Label(inventory, "alertForBoxButton", "(!)");
        inventoryObject.SetActive(false);

        UIPopupTutorial tutorial = Make<UIPopupTutorial>("Popup Tutorial");
        // The tutorial's openBoxButton is the inventory's one-box button object itself.
        Set(tutorial, "openBoxButton", ((Text)Get(inventory, "oneBoxButtonText")).transform);
        Label(tutorial, "arrow", "-> tap here");
        ((Transform)Get(tutorial, "arrow")).gameObject.SetActive(false);

        // The controller shares the rewards popup with the inventory, and its Start begins the
        // login.
        Set(Make<OutgameController>("Outgame Controller"), "popupRewards", rewards);
    }

    private static void BuildIngame()
    {
        Text<Transform>("Temp Objects", null, "Connecting...");
        Text<PingFPS>("Ping", null, "");
        Make<SpawnController>("Spawn Controller");
        Make<TutorialBattleController>("Tutorial Battle Controller");
        Make<UIViewScoreboard>("Scoreboard");
        Make<TimeController>("Clock");
        UIViewFadeHUD hud = Make<UIViewFadeHUD>("HUD");
        Label(hud, "overlay", "(faded out)");
    }

    private static void BuildMap(string map)
    {
        // Each map scene gets a root named after it, holding two spawn points and a tutorial
        // helper.
        Transform root = Make<Transform>(map);
        Make<SpawnPoint>("Spawn A", root);
        Make<SpawnPoint>("Spawn B", root);
        Make<TutorialBattleHelper>("Tutorial", root);
    }

    public static void Command(string line)
    {
        // Input splits on whitespace but keeps a double-quoted run as one word and strips the
        // quotes, so type name "Big Bob" gives type, name and Big Bob.
        string[] words = Regex.Matches(line, "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).ToArray();
        if (words.Length == 0) { return; }
        // rest is the raw text after the command word, with quotes kept, so gui Play "Now" passes
        // on Play "Now".
        string rest = line.Trim().Substring(words[0].Length).Trim();
        // arg is null for a bare command. Commands that parse it then throw, except inventory,
        // which defaults to 0.
        string arg = words.Length > 1 ? words[1] : null;
        switch (words[0])
        {
            case "mail": mail.OpenMailPopup(); break;
            // The Nth child of the scroll content is counted in sibling order, hidden rows
            // included. Its onClick opens the viewer for that row's index.
            case "mail-item":
                ((DynamicScrollView)Get(mail, "scrollView")).scrollRect.content.GetChild(int.Parse(arg)).GetComponent<Button>().onClick.Invoke();
                break;
            case "mail-button": mail.OnClickBtn(); break;
            case "viewer-button": viewer.OnClickBtn(); break;
            case "inventory": inventory.OpenWithValues(int.Parse(arg ?? "0")); break;
            // Rows are found by name, which UpdateEntity sets to the heroID. First throws when no
            // row matches.
            case "select": UnityEngine.Object.FindObjectsOfType<ListItemHero>().First(r => r.name == arg).OnSelectButton(); break;
            case "open-box": inventory.OnBoxOpenButton(); break;
            case "open-boxes": inventory.OnClickButtonOpenMultiBoxes(); break;
            case "levelup": levelup.OpenWithValues(int.Parse(arg), int.Parse(words[2])); break;
            case "buy":
                // The route follows the platform given with --platform.
                if (Application.platform == RuntimePlatform.Android) { OneSDKDataUtils.getInstance().Purchase(arg); }
                else { PurchaseManager.Instance.Purchase(arg); }
                break;
            case "play":
                RealtimeNetworkManager.Instance.CurrentRoomName = arg;
                // play r1 joins room r1, and play r1 create creates it.
                RealtimeNetworkManager.Instance.JoinMode = words.Length < 3 || words[2] != "create";
                SceneChangeManager.Instance.LoadInGame();
                break;
            case "close-room": RealtimeNetworkManager.Instance.CloseRoom(); break;
            case "loose-filter": RealtimeNetworkManager.Instance.LooseRoomFilter(); break;
            case "leave": PhotonNetwork.Disconnect(); break;
            case "page":
                PageOpen page = UnityEngine.Object.FindObjectOfType<PageOpen>();
                // Any other word, or none, falls through to OpenAndroid.
                if (arg == "youtube") { page.OpenYoutube(); }
                else if (arg == "market") { page.OpenMarketPage(); }
                else if (arg == "review") { page.OpeniOSReview(); }
                else { page.OpenAndroid(); }
                break;
            case "ok": alert.OnOkButton(); break;
            case "cancel": alert.OnCancelButton(); break;
            case "close":
                // A missing or unknown name closes the alert.
                UIPopup popup = arg == "mail" ? mail : arg == "viewer" ? viewer : arg == "inventory" ? inventory : arg == "rewards" ? rewards : arg == "levelup" ? levelup : (UIPopup)alert;
                popup.Close();
                break;
            case "tap-version": OutLog.OnClickSwitch(); break;
            // gui queues a click carrying the rest of the line, while type queues its two words as
            // the pair.
            case "gui": GUI.queued.Add(("click", rest)); break;
            case "type": GUI.queued.Add((arg, words[2])); break;
            // frames N runs exactly N frame times and returns, skipping the default run below.
            // Unknown commands also return without frames.
            case "frames": Run(int.Parse(arg) * Player.FrameTime); return;
            default: Console.WriteLine("Unknown command: " + words[0]); return;
        }
        // Other commands get two seconds of frames so the work they started can proceed before the
        // screen is printed.
        Run();
    }

    public static string Screen()
    {
        var screen = new StringBuilder("== " + SceneManager.GetActiveScene().name + " ==\n");
        // Each Text with non-empty text is listed under its full path from the root, with embedded
        // newlines shown as |.
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => !string.IsNullOrEmpty(t.text)))
        {
            string path = text.name;
            for (Transform t = text.transform.parent; t != null; t = t.parent) { path = t.name + "/" + path; }
            screen.AppendLine(path + ": " + text.text.Replace("\n", " | "));
        }
        foreach (Image image in UnityEngine.Object.FindObjectsOfType<Image>().Where(i => i.sprite != null))
        {
            // Images with a sprite show only their parent's name and their own.
            screen.AppendLine("[Image] " + image.transform.parent?.name + "/" + image.name + ": " + image.sprite.name);
        }
        GUI.drawn.ForEach(d => screen.AppendLine("[GUI] " + d));
        Application.opened.ForEach(u => screen.AppendLine("[Opened] " + u));
        // Opened entries are cleared after printing so each shows once, while GUI.drawn is left
        // untouched.
        Application.opened.Clear();
        return screen.ToString();
    }
}
