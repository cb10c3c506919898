using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Does the scene's part: creates the room's objects with their components under one inactive
/// root, sets their fields as the scene would, then activates the root so Awake and OnEnable see
/// their references. Art and clips are blank placeholders named after their fields. Positions are
/// screen units, 1000 x 600, and no two world colliders overlap.
/// </summary>
public static class Room
{
    public static GameObject Build()
    {
        var room = new GameObject("Room");
        room.SetActive(false);
        Transform root = room.transform;

        var camera = Add("Main Camera", root).AddComponent<Camera>();
        Add("EventSystem", root).AddComponent<EventSystem>();
        Add("GameManager", root).AddComponent<GameManager>();

        // Sound
        GameObject audioObject = Add("AudioManager", root);
        var audio = audioObject.AddComponent<AudioManager>();
        audio.sfxMain = Add("SfxMain", audioObject.transform).AddComponent<AudioSource>();
        audio.sfxBox = Add("SfxBox", audioObject.transform).AddComponent<AudioSource>();
        audio.typingSource = Add("TypingSource", audioObject.transform).AddComponent<AudioSource>();
        audio.rainSource = Add("RainSource", audioObject.transform).AddComponent<AudioSource>();
        audio.ambienceSource = Add("AmbienceSource", audioObject.transform).AddComponent<AudioSource>();
        audio.ambienceClips = new[] { Clip("ambienceClip1", 4f), Clip("ambienceClip2", 8f), Clip("ambienceClip3", 12f) };
        Placeholders(audio);

        var cursor = Add("CursorManager", root).AddComponent<CursorManager>();
        cursor.mainCamera = camera;
        Placeholders(cursor);

        // Background layers
        GameObject bgShadows = Art("BgLightsShadows", root, 500, 300);
        GameObject bgLightsOff = Art("BgLightsOff", root, 500, 300);
        GameObject[] figureShadows = { Art("FigureShadow1", root, 450, 30), Art("FigureShadow2", root, 650, 30) };
        GameObject bgCoffee = Art("BgCoffee", root, 300, 40);
        GameObject bgCoffeeEmpty = Art("BgCoffeeEmpty", root, 300, 40);

        // Props
        Solid("Window", root, 150, 450, 150, 150).AddComponent<WindowInteraction>();

        var lamp = Solid("Lamp", root, 900, 420, 80, 150).AddComponent<LampInteraction>();
        lamp.bgLightsOff = bgLightsOff;
        lamp.bgLightsShadows = bgShadows;
        lamp.figureShadows = figureShadows;

        GameObject steamObject = Art("Steam", root, 300, 80, 0.8f);
        var steam = steamObject.AddComponent<SteamController>();
        steam.steamRenderer = steamObject.GetComponent<SpriteRenderer>();
        steam.steamAnimator = steamObject.AddComponent<Animator>();

        var coffee = Solid("Coffee", root, 300, 40, 40, 40).AddComponent<CoffeeInteraction>();
        coffee.bgCoffee = bgCoffee;
        coffee.bgCoffeeEmpty = bgCoffeeEmpty;
        coffee.steamController = steam;

        GameObject rainObject = Art("Rain", root, 500, 300, 0.6f);
        var rain = rainObject.AddComponent<RainController>();
        rain.rainRenderer = rainObject.GetComponent<SpriteRenderer>();
        rain.rainAnimator = rainObject.AddComponent<Animator>();

        // Phone
        GameObject phoneObject = Solid("Phone", root, 150, 100, 60, 100);
        var phone = phoneObject.AddComponent<PhoneInteraction>();
        phone.phoneClosed = Art("PhoneClosed", phoneObject.transform, 150, 100);
        phone.phoneNotification = Art("PhoneNotification", phoneObject.transform, 150, 100);
        phone.phoneOpenCloseup = Solid("PhoneCloseup", root, 500, 300, 240, 400);

        // Box: one state object shows at a time.
        GameObject boxObject = Add("Box", root, 800, 80);
        var box = boxObject.AddComponent<BoxInteraction>();
        box.boxIdle = Solid("BoxIdle", boxObject.transform, 800, 80, 120, 120);
        box.boxTurn = Solid("BoxTurn", boxObject.transform, 800, 80, 120, 120);
        box.boxTurnBack = Solid("BoxTurnBack", boxObject.transform, 800, 80, 120, 120);
        box.boxOpen = Solid("BoxOpen", boxObject.transform, 800, 80, 120, 120);
        box.boxTurn.SetActive(false);
        box.boxTurnBack.SetActive(false);
        box.boxOpen.SetActive(false);
        box.phoneInteraction = phone;

        // Desk figures, hidden until one is revealed
        string[] colors = { "Pink", "White", "Green", "Blue", "Orange", "Black" };
        var figures = new FigureInteraction[colors.Length];
        for (int i = 0; i < colors.Length; i++)
        {
            figures[i] = Solid(colors[i] + "Figure", root, 400 + 60 * i, 40, 40, 40).AddComponent<FigureInteraction>();
            figures[i].phoneInteraction = phone;
            figures[i].gameObject.SetActive(false);
        }

        GameObject canvas = Ui("Canvas", root, 0, 0);
        canvas.AddComponent<Canvas>();

        // Chat, over the phone close-up
        GameObject chatObject = Ui("PhoneChat", canvas.transform, 0, 0);
        var chat = chatObject.AddComponent<PhoneChatController>();
        phone.chatController = chat;
        box.chatController = chat;
        foreach (FigureInteraction figure in figures) figure.chatController = chat;
        chat.phoneInteraction = phone;
        chat.boxInteraction = box;
        chat.rainController = rain;

        chat.newMessagePopup = Panel("NewMessagePopup", chatObject.transform, 500, 400, 200, 100);
        chat.popupText = Text("PopupText", chat.newMessagePopup.transform, 500, 420);
        chat.openBtn = Button("OpenButton", chat.newMessagePopup.transform, 500, 370, 100, 30);

        chat.chatPanel = Panel("ChatPanel", chatObject.transform, 500, 300, 220, 380);
        Transform chatPanel = chat.chatPanel.transform;
        chat.usernameText = Text("Username", chatPanel, 500, 470);
        GameObject scrollView = Ui("ScrollView", chatPanel, 500, 300);
        chat.scrollRect = scrollView.AddComponent<ScrollRect>();
        chat.content = Ui("Content", scrollView.transform, 500, 400).transform;
        chat.leftBubbleTemplate = Bubble("LeftBubble", chatPanel);
        chat.rightBubbleTemplate = Bubble("RightBubble", chatPanel);
        chat.typingIndicator = Panel("TypingIndicator", chatPanel, 430, 215, 40, 14);
        chat.typingPreviewText = Text("TypingPreview", chatPanel, 500, 95);

        chat.choicesPanel = Ui("ChoicesPanel", chatPanel, 500, 150);
        chat.choiceButton1 = Choice("Choice1", chat.choicesPanel.transform, 180);
        chat.choiceButton2 = Choice("Choice2", chat.choicesPanel.transform, 150);
        chat.choiceButton3 = Choice("Choice3", chat.choicesPanel.transform, 120);

        chat.colorChoicePanel = Ui("ColorChoicePanel", chatPanel, 500, 165);
        Transform colorPanel = chat.colorChoicePanel.transform;
        chat.btnPink = Button("PinkButton", colorPanel, 440, 180, 56, 26);
        chat.btnWhite = Button("WhiteButton", colorPanel, 500, 180, 56, 26);
        chat.btnGreen = Button("GreenButton", colorPanel, 560, 180, 56, 26);
        chat.btnOrange = Button("OrangeButton", colorPanel, 440, 150, 56, 26);
        chat.btnBlue = Button("BlueButton", colorPanel, 500, 150, 56, 26);
        chat.btnBlack = Button("BlackButton", colorPanel, 560, 150, 56, 26);

        // Reveal
        GameObject revealObject = Ui("Reveal", canvas.transform, 0, 0);
        var reveal = revealObject.AddComponent<RevealController>();
        box.revealController = reveal;
        reveal.chatController = chat;
        reveal.revealPanel = Panel("RevealPanel", revealObject.transform, 500, 300, 1000, 600);
        reveal.bgAnimator = Panel("Sparkle", reveal.revealPanel.transform, 500, 330, 300, 300).AddComponent<Animator>();
        reveal.rewardFigureImage = Panel("FigureImage", reveal.revealPanel.transform, 500, 330, 160, 160).GetComponent<Image>();
        reveal.figureNameText = Text("FigureName", reveal.revealPanel.transform, 500, 200);
        Button("CloseButton", reveal.revealPanel.transform, 500, 100, 120, 30).onClick.AddListener(reveal.CloseReveal);
        reveal.revealPanel.SetActive(false);
        reveal.pinkDeskFigure = figures[0].gameObject;
        reveal.whiteDeskFigure = figures[1].gameObject;
        reveal.greenDeskFigure = figures[2].gameObject;
        reveal.blueDeskFigure = figures[3].gameObject;
        reveal.orangeDeskFigure = figures[4].gameObject;
        reveal.blackDeskFigure = figures[5].gameObject;
        Placeholders(reveal);

        // Progress HUD and the end of the day
        GameObject hudObject = Ui("HUD", canvas.transform, 0, 0);
        var progress = hudObject.AddComponent<ProgressUIController>();
        GameObject progressUI = Ui("ProgressUI", hudObject.transform, 0, 0);
        progress.dayLabelText = Text("DayLabel", progressUI.transform, 120, 580);
        progress.counterText = Text("Counter", progressUI.transform, 900, 580);
        progress.endDayPanel = Panel("EndDayPanel", hudObject.transform, 500, 300, 1000, 600);
        progress.endDayCanvasGroup = progress.endDayPanel.AddComponent<CanvasGroup>();
        progress.endDayTitleText = Text("EndDayTitle", progress.endDayPanel.transform, 500, 320);
        progress.endDaySubtitleText = Text("EndDaySubtitle", progress.endDayPanel.transform, 500, 280);

        // Dropdown sample
        GameObject sampleObject = Ui("DropdownSample", canvas.transform, 0, 0);
        var sample = sampleObject.AddComponent<DropdownSample>();
        Serialized(sample, "dropdownWithoutPlaceholder", Panel("DropdownWithoutPlaceholder", sampleObject.transform, 700, 560, 100, 24).AddComponent<TMP_Dropdown>());
        var withPlaceholder = Panel("DropdownWithPlaceholder", sampleObject.transform, 810, 560, 100, 24).AddComponent<TMP_Dropdown>();
        withPlaceholder.value = -1;
        Serialized(sample, "dropdownWithPlaceholder", withPlaceholder);
        Serialized(sample, "text", Text("DropdownLabel", sampleObject.transform, 810, 530));
        Button("DropdownButton", sampleObject.transform, 920, 560, 80, 24).onClick.AddListener(sample.OnButtonClick);

        // Menus, drawn over everything
        GameObject menusObject = Ui("Menus", canvas.transform, 0, 0);
        var menu = menusObject.AddComponent<MenuManager>();
        menu.progressUIRoot = progressUI;
        menu.startMenuPanel = Panel("StartMenu", menusObject.transform, 500, 300, 1000, 600);
        menu.startMenuPanel.AddComponent<MenuPop>();
        Button("PlayButton", menu.startMenuPanel.transform, 500, 300, 160, 40).onClick.AddListener(menu.PlayGame);
        menu.pauseMenuPanel = Panel("PauseMenu", menusObject.transform, 500, 300, 1000, 600);
        menu.pauseMenuPanel.AddComponent<MenuPop>();
        Button("ResumeButton", menu.pauseMenuPanel.transform, 500, 340, 160, 40).onClick.AddListener(menu.ResumeGame);
        menu.volumeSlider = Panel("VolumeSlider", menu.pauseMenuPanel.transform, 500, 290, 200, 20).AddComponent<Slider>();
        Button("QuitButton", menu.pauseMenuPanel.transform, 500, 240, 160, 40).onClick.AddListener(menu.QuitGame);
        menu.pauseMenuPanel.SetActive(false);

        room.SetActive(true);
        return room;
    }

    // Positions are given on the screen and stored relative to the parent.
    static GameObject Add(string name, Transform parent, float x = 0f, float y = 0f, params System.Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x - parent.position.x, y - parent.position.y, 0f);
        return go;
    }

    static GameObject Art(string name, Transform parent, float x, float y, float alpha = 1f)
    {
        GameObject go = Add(name, parent, x, y);
        var renderer = go.AddComponent<SpriteRenderer>();
        renderer.sprite = new Sprite { name = name };
        renderer.color = new Color(1f, 1f, 1f, alpha);
        return go;
    }

    static GameObject Solid(string name, Transform parent, float x, float y, float width, float height)
    {
        GameObject go = Art(name, parent, x, y);
        go.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
        return go;
    }

    static GameObject Ui(string name, Transform parent, float x, float y, float width = 0f, float height = 0f)
    {
        GameObject go = Add(name, parent, x, y, typeof(RectTransform));
        ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
        return go;
    }

    static GameObject Panel(string name, Transform parent, float x, float y, float width, float height)
    {
        GameObject go = Ui(name, parent, x, y, width, height);
        go.AddComponent<Image>();
        return go;
    }

    static TextMeshProUGUI Text(string name, Transform parent, float x, float y, float width = 0f, float height = 0f)
    {
        return Ui(name, parent, x, y, width, height).AddComponent<TextMeshProUGUI>();
    }

    // A button with its label child, the same size, on top.
    static Button Button(string name, Transform parent, float x, float y, float width, float height)
    {
        GameObject go = Panel(name, parent, x, y, width, height);
        go.AddComponent<UIButtonSound>();
        Text("Label", go.transform, x, y, width, height).text = name.Replace("Button", "");
        return go.AddComponent<Button>();
    }

    static Button Choice(string name, Transform parent, float y)
    {
        Button button = Button(name, parent, 500, y, 200, 26);
        var label = button.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
        label.gameObject.AddComponent<ChoiceHoverColor>().text = label;
        return button;
    }

    // A chat row with its bubble and text; inactive, as the template of a message.
    static GameObject Bubble(string name, Transform parent)
    {
        Vector3 at = parent.position;
        GameObject row = Ui(name, parent, at.x, at.y);
        var bubble = row.AddComponent<ChatBubbleUI>();
        bubble.rowLayoutElement = row.AddComponent<LayoutElement>();
        GameObject background = Panel("Bubble", row.transform, at.x, at.y, 0f, 0f);
        bubble.bubbleBg = (RectTransform)background.transform;
        bubble.messageText = Text("Text", background.transform, at.x, at.y);
        bubble.messageText.fontSize = 10f;
        bubble.textRect = (RectTransform)bubble.messageText.transform;
        row.SetActive(false);
        return row;
    }

    static AudioClip Clip(string name, float seconds = 1f) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    // Every unassigned clip, sprite and texture gets a blank one named after its field.
    static void Placeholders(Component component)
    {
        foreach (FieldInfo field in component.GetType().GetFields())
        {
            if (field.GetValue(component) != null) continue;
            if (field.FieldType == typeof(AudioClip)) field.SetValue(component, Clip(field.Name));
            else if (field.FieldType == typeof(Sprite)) field.SetValue(component, new Sprite { name = field.Name });
            else if (field.FieldType == typeof(Texture2D)) field.SetValue(component, new Texture2D(32, 32) { name = field.Name });
        }
    }

    // Private [SerializeField] fields, set the way the scene loader sets them.
    static void Serialized(Component component, string field, object value)
    {
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
    }
}
