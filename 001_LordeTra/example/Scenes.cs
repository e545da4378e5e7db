// The host's part: what the scene files would hold, built in code and registered with the engine
// stand-in for each scene name the app loads.
using System;
using System.Reflection;
using LordeTra.Phone;
using UnityEngine;
using UnityEngine.UI;

namespace LordeTraExample
{
    /// <summary>
    /// Builds in code the object hierarchies that the app's scenes hold, and registers one builder
    /// per scene name for the engine to call on each load. Each builder creates objects under an
    /// inactive root and wires the components' public fields, plus a private field by reflection.
    /// It activates the root last, so Unity runs the components' Awake only after their fields are
    /// set. The main ocean scene also builds the overlay and tag roots that survive scene loads,
    /// but only on its first load. The static RemoteHost, RelayPort and Apps fields must be set
    /// before Register and before the first load, since the builders read them.
    /// </summary>
    public static class Scenes
    {
        // The remote relay and file servers (HttpManager.needUpdateRemote): null keeps them off.
        public static string RemoteHost;
        /// <summary>
        /// Relay port given to Boot unless the command line sets another.
        /// </summary>
        public static int RelayPort = 9988;
        // The apps of the bottom bar (BottomIconsAsset.allBottomIcons).
        public static readonly System.Collections.Generic.List<string> Apps = new System.Collections.Generic.List<string>();

        // The build order gives the scenes' build indexes.
        public static void Register()
        {
            // The registration order matches FrameStateMgr's sceneNames, so ids 0 to 3 agree.
            EngineHost.RegisterScene("TempScene", () => { });
            EngineHost.RegisterScene("LordeTraProject", BuildOcean);
            EngineHost.RegisterScene("Book", BuildBook);
            // The timeline scene holds only a camera.
            EngineHost.RegisterScene("Timeline", () => Camera("Main Camera"));
        }

        /// <summary>
        /// Creates a UI object with a RectTransform. It is parented without keeping world position,
        /// so its local values stay as set; with a null parent it stays at the scene root.
        /// </summary>
        public static GameObject UI(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>
        /// Creates a child holding one component and returns that component.
        /// </summary>
        static T Add<T>(string name, Transform parent) where T : Component
        {
            return UI(name, parent, typeof(T)).GetComponent<T>();
        }

        /// <summary>
        /// Tagged MainCamera so Camera.main finds it. It is orthographic with half-height 5, placed
        /// 10 units back on z.
        /// </summary>
        static GameObject Camera(string name)
        {
            var cam = new GameObject(name, typeof(Camera));
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0, 0, -10);
            var c = cam.GetComponent<Camera>();
            c.orthographic = true;
            c.orthographicSize = 5;
            return cam;
        }

        /// <summary>
        /// Sets an instance non-public field, looked up by name on the target's own type.
        /// </summary>
        static void SetPrivate(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        static Sprite Blank()
        {
            // A 4x4 sprite with a centred pivot, used wherever a component needs some sprite.
            return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        }

        static Button Button(string name, Transform parent, UnityEngine.Events.UnityAction onClick = null)
        {
            // The Image serves as the button's graphic, and a child Text holds its label.
            var b = UI(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
            Add<Text>("Text", b.transform);
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }

        // The main ocean scene. Objects that keep themselves across loads (the first
        // OceanMainCamera, the tag root) are built once.
        static void BuildOcean()
        {
            var root = new GameObject("Scene");
            // The root and camera stay inactive while wiring, so no Awake sees unset fields.
            root.SetActive(false);
            var camGo = Camera("Main Camera");
            camGo.SetActive(false);
            // The ripple effect sits on the camera and is handed to Boot.
            var ripple = camGo.AddComponent<RippleEffect>();

            // The phone side: Boot with the web, QR code, ripple, phone panel and dealing root.
            var phoneCanvas = UI("PhoneCanvas", root.transform, typeof(Canvas));
            ((RectTransform)phoneCanvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            var boot = new GameObject("Boot");
            boot.transform.SetParent(root.transform, false);
            var b = boot.AddComponent<Boot>();
            var http = boot.AddComponent<HttpManager>();
            // Remote updates are on only when a remote host was given.
            http.needUpdateRemote = RemoteHost != null;
            if (RemoteHost != null)
            {
                b.ip = RemoteHost;
                HttpManager.remoteInterHttpUrl = HttpManager.remoteOuterHttpUrl = "http://" + RemoteHost + ":3391/fileServer/";
                HttpManager.remoteInterReadUrl = HttpManager.remoteOuterReadUrl = "http://" + RemoteHost + ":3393/";
            }
            b.port = RelayPort;
            b.rippleEffect = ripple;
            b.QrCode = UI("QRCode", phoneCanvas.transform, typeof(RawImage), typeof(QRCode)).GetComponent<QRCode>();
            // A blank 40x40 texture as the QR code's icon.
            b.QrCode.icon = new Texture2D(40, 40);
            var phone = UI("PhoneManager", phoneCanvas.transform, typeof(BoxCollider2D), typeof(Animator), typeof(PhoneManager), typeof(L_PhoneEffect));
            b.phoneManager = phone.GetComponent<PhoneManager>();
            b.phoneManager.canvasRect = (RectTransform)phoneCanvas.transform;
            var effect = phone.GetComponent<L_PhoneEffect>();
            effect.animator = phone.GetComponent<Animator>();
            // Two events on the "l_mobileglow" clip, at 0.5 and at 1, call these methods on the
            // phone object.
            EngineHost.AddAnimationEvent(effect.animator, "l_mobileglow", 0.5f, "ShowBackGroundTween");
            EngineHost.AddAnimationEvent(effect.animator, "l_mobileglow", 1f, "ShowVideo");
            effect.background = UI("Background", phone.transform, typeof(Image), typeof(Animation)).GetComponent<Image>();
            effect.backgroundTopBot = UI("BackgroundTopBot", phone.transform);
            effect.avPlayerUI = (RectTransform)UI("AVPlayerUI", phone.transform).transform;
            b.paiRoot = UI("PaiRoot", phoneCanvas.transform).transform;
            // SelectLineType keeps its two sprites in a private field, so reflection sets them.
            SetPrivate(UI("ScanLineImage", phoneCanvas.transform, typeof(Image), typeof(SelectLineType)).GetComponent<SelectLineType>(),
                "images", new[] { Blank(), Blank() });

            // The ocean: ships, dolphins, the hockey game and the effect canvases.
            var ocean = UI("OceanCanvas", root.transform, typeof(Canvas));
            ocean.GetComponent<Canvas>().worldCamera = camGo.GetComponent<Camera>();
            // The ocean objects are handed to ResourceMgr's instance through its fields.
            var res = ResourceMgr._Instance;
            res.ships = new[] { UI("Ship0", ocean.transform).transform, UI("Ship1", ocean.transform).transform };
            // The ships swim 100 units in front of the camera, where MoveTarget projects its targets.
            foreach (var ship in res.ships) ship.position = new Vector3(0, 0, 90);
            var pivot = new GameObject("DolphinPivot");
            pivot.transform.SetParent(ocean.transform, false);
            var dolphin = new GameObject("Dolphin", typeof(DolphinController)).GetComponent<DolphinController>();
            dolphin.transform.SetParent(pivot.transform, false);
            // Each dolphin moves around the pivot: the first at radius 3, the second at radius 2
            // and set to move with the user.
            dolphin.parent = pivot.transform;
            dolphin._Radius = 3;
            var next = new GameObject("Dolphin2", typeof(DolphinController)).GetComponent<DolphinController>();
            next.transform.SetParent(pivot.transform, false);
            next.parent = pivot.transform;
            next._MoveType = DolphinController.MoveType.MoveWithUser;
            next._Radius = 2;
            res.dolphins = new[] { dolphin, next };
            var hockey = UI("HockeyGame", ocean.transform);
            // The hockey game starts hidden; HockeyBtn shows it.
            hockey.SetActive(false);
            res.hockeyGame = hockey;
            Button("HockeyBtn", ocean.transform, () => hockey.SetActive(true));
            var exit = UI("ExitHockeyBtn", hockey.transform, typeof(Image), typeof(Button), typeof(ExitHockeyGameBtn)).GetComponent<ExitHockeyGameBtn>();
            // The exit button asks through its tip, and the Yes and No buttons under the tip
            // answer.
            exit.GetComponent<Button>().onClick.AddListener(exit.OnExitBtnClick);
            exit.tip = (RectTransform)UI("Tip", exit.transform).transform;
            Button("Yes", exit.tip, exit.OnYesBtnClick);
            Button("No", exit.tip, exit.OnNoBtnClick);

            // On a later load of this scene, the overlay kept from the first load is reused
            // instead of a second one being built.
            if (OceanMainCamera._instace == null)
            {
                BuildOverlay();
            }
            // The settings window belongs to this scene's root, so it is rebuilt on each load.
            BuildSettings(root.transform);

            // The camera is activated before the root, so the canvas's world camera is live when
            // the scene's components wake.
            camGo.SetActive(true);
            root.SetActive(true);
        }

        // OceanMainCamera with its canvases (bottom items, car panel, effects) and tips; it keeps
        // itself across scene loads.
        static void BuildOverlay()
        {
            var go = new GameObject("OceanMainCamera");
            // Kept inactive until fully wired, like the scene root.
            go.SetActive(false);
            var main = go.AddComponent<OceanMainCamera>();
            main.unityHookMsg = go.AddComponent<UnityHookMsg>();
            main.m_SleepImageObj = UI("SleepImage", go.transform, typeof(Image));
            main.m_SleepImage = main.m_SleepImageObj.GetComponent<Image>();
            main.m_SleepImageObj.SetActive(false);
            var bottom = UI("BottonItemCanvas", go.transform, typeof(Canvas));
            var icons = ScriptableObject.CreateInstance<BottomIconsAsset>();
            // The bottom bar lists the apps named on the command line; with none, it has no icons.
            icons.allBottomIcons = Apps.ToArray();
            var container = bottom.AddComponent<AppContainerControl>();
            for (int i = 0; i < icons.allBottomIcons.Length; i++)
            {
                // A per-iteration copy, so each icon's listener loads its own app rather than the
                // loop's last one.
                string app = icons.allBottomIcons[i];
                var icon = UI("App" + i, bottom.transform, typeof(Image), typeof(PQButton)).GetComponent<PQButton>();
                icon.longPressContainer = container;
                icon.onClick.AddListener(() => DeskTagMgr._Instance.LoadTagNotice(app));
            }
            var car = UI("CarTagCanvas", go.transform, typeof(Canvas));
            var effects = UI("EffectCanvas", go.transform, typeof(Canvas));
            // Tagged so the effect canvas can be found by tag.
            effects.tag = "EffectCanvas";
            // The car and effect canvases start hidden.
            car.SetActive(false);
            effects.SetActive(false);
            // allCanvas lists the canvases in the order bottom bar, car panel, effects.
            main.allCanvas = new[] { bottom.transform, car.transform, effects.transform };
            main.carTagMgr = BuildCarPanel(car.transform);
            var notice = UI("NoticeCanvas", go.transform, typeof(Canvas));
            main.noticeCanvas = notice.GetComponent<Canvas>();
            main.resoulutionTip = (RectTransform)UI("ResolutionTip", notice.transform, typeof(Text)).transform;
            main.resoulutionTip.gameObject.SetActive(false);
            // The notice canvas starts hidden. AlertManager activates it when it shows a toast
            // there.
            notice.SetActive(false);
            var deviceTip = UI("DeviceTip", go.transform);
            main.cameraDeviceTextTip = Add<Text>("Text", deviceTip.transform);
            deviceTip.SetActive(false);
            UI("TouchClickedMeHandler", go.transform, typeof(TouchClickedMeHandler));

            // A separate root kept across loads. Its Awake runs when it is activated below.
            var tags = new GameObject("DontDestroyedWhenLoadScene");
            tags.SetActive(false);
            var keep = tags.AddComponent<DontDestroyedWhenLoadScene>();
            keep.m_tagResParentTrans = UI("TagRes", tags.transform, typeof(Canvas)).transform;
            keep.m_tagNoticeTrans = (RectTransform)UI("TagNotice", tags.transform, typeof(Canvas)).transform;
            keep.m_noticeText = Add<Text>("NoticeText", keep.m_tagNoticeTrans);
            // Cancel deletes all pending tag notices and hides the panel.
            Button("CancelBtn", keep.m_tagNoticeTrans, () => { DeskTagMgr._Instance.DeleteAllNotice(); keep.m_tagNoticeTrans.gameObject.SetActive(false); });
            keep.m_tagNoticeTrans.gameObject.SetActive(false);
            tags.SetActive(true);
            go.SetActive(true);
        }

        static CarTagMgr BuildCarPanel(Transform canvas)
        {
            var mgr = canvas.gameObject.AddComponent<CarTagMgr>();
            // The car camera is a child of the car canvas.
            mgr.carTagCarmara = new GameObject("CarCamera", typeof(Camera)).GetComponent<Camera>();
            mgr.carTagCarmara.transform.SetParent(canvas, false);
            // Three tabs with one page each. Tab i's index matches pages[i], which SetSelectBtn
            // uses to show only that page.
            mgr.tagBtns = new CarTagBtn[3];
            mgr.pages = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                var btn = UI("Tab" + i, canvas, typeof(Image), typeof(Button), typeof(CarTagBtn)).GetComponent<CarTagBtn>();
                btn.index = i;
                btn.mgr = mgr;
                btn.rt = (RectTransform)btn.transform;
                btn.text = Add<Text>("Text", btn.transform);
                btn.normal = Blank();
                btn.Press = Blank();
                mgr.tagBtns[i] = btn;
                mgr.pages[i] = UI("Page" + i, canvas, typeof(Image), typeof(PQDoubleClick));
                mgr.pages[i].GetComponent<PQDoubleClick>().carTagMgr = mgr;
                // Pages stay hidden until their tab is selected.
                mgr.pages[i].SetActive(false);
            }
            mgr.logo = UI("Logo", canvas, typeof(Image), typeof(CarLogo)).GetComponent<CarLogo>();
            mgr.logo.rt = (RectTransform)mgr.logo.transform;
            // The logo starts 300 units left of centre.
            mgr.logo.rt.anchoredPosition = new Vector2(-300, 0);
            mgr.logo.sr = mgr.logo.GetComponent<Image>();
            mgr.fullScreenView = UI("FullScreenView", canvas, typeof(Image));
            mgr.fullScreenView.SetActive(false);
            // RemoveCarEffect plays this countdown before the panel hides.
            var quit = new GameObject("QuitAnimation", typeof(SpriteRenderer), typeof(Animator), typeof(CarQuitAnimationEvent));
            quit.transform.SetParent(canvas, false);
            mgr.quitAnimation = quit.GetComponent<CarQuitAnimationEvent>();
            mgr.quitAnimation.countDownAnimator = quit.GetComponent<Animator>();
            mgr.quitAnimation.sr = quit.GetComponent<SpriteRenderer>();
            return mgr;
        }

        // The settings window with its two pages; a button opens it.
        static void BuildSettings(Transform root)
        {
            var canvas = UI("SettingCanvas", root, typeof(Canvas));
            var mgr = canvas.AddComponent<GlobalSettingMgr>();
            // The settings window opens from this button and closes from CloseBtn.
            Button("SettingBtn", canvas.transform, mgr.OpenSetting);
            var panel = UI("SettingPanel", canvas.transform, typeof(Image));
            mgr.settingPanel = panel;
            mgr.captionText = Add<Text>("Caption", panel.transform);
            Button("CloseBtn", panel.transform, mgr.CloseSetting);
            // ShowWidget indexes widgets by this value, so the widgets array set below must list
            // the pages in LeftClickSettingType's order.
            Button("GeneralBtn", panel.transform, () => mgr.ShowWidget((int)LeftClickSettingType.General));
            Button("PhoneBtn", panel.transform, () => mgr.ShowWidget((int)LeftClickSettingType.PhoneIdentify));

            var global = UI("GlobalSetting", panel.transform).AddComponent<GlobalSetting>();
            global._inputField = UI("TableName", global.transform, typeof(Image), typeof(InputField), typeof(InputFieldOnFocus)).GetComponent<InputField>();
            // The edited text is ignored. The handler reads the field itself, and the "type" input
            // command reaches it through onEndEdit.
            global._inputField.onEndEdit.AddListener(s => global.OnInputFieldEndEditor());
            global.tipIp = Add<Text>("Ip", global.transform);
            Button("QuitBtn", global.transform, global.QuitApp);

            var phone = UI("PhoneIdentifySetting", panel.transform).AddComponent<PhoneIdentifySetting>();
            phone.horizontalLayoutGroups = new HorizontalLayoutGroup[3];
            // Three horizontal rows spaced 10 apart.
            for (int i = 0; i < 3; i++)
            {
                phone.horizontalLayoutGroups[i] = Add<HorizontalLayoutGroup>("Row" + i, phone.transform);
                phone.horizontalLayoutGroups[i].spacing = 10;
            }
            phone.editorBtn = new[] { Button("ImageVideoEditBtn", phone.transform), Button("DocEditBtn", phone.transform) };
            // The two commit buttons pass 0 and 1 to the same handler.
            Button("CommitBtn", phone.transform, () => phone.HandleUpdateOrImport(0));
            Button("DocCommitBtn", phone.transform, () => phone.HandleUpdateOrImport(1));
            phone.resetBtn = Button("ResetBtn", phone.transform, phone.HandleResetBtnClick);
            Button("SetDefaultBtn", phone.transform, phone.HandleSetDefaultClick);
            phone.curTipText = Add<Text>("Tip", phone.transform);
            mgr.widgets = new SettingWidget[] { global, phone };
            // Both pages and the panel stay hidden until OpenSetting shows them.
            global.gameObject.SetActive(false);
            phone.gameObject.SetActive(false);
            panel.SetActive(false);
        }

        // The book scene: the book with its buttons, panel and tips.
        static void BuildBook()
        {
            var root = new GameObject("Book");
            root.SetActive(false);
            // The book scene has its own camera under its root.
            Camera("Main Camera").transform.SetParent(root.transform, false);
            var canvas = UI("BookCanvas", root.transform, typeof(Canvas));
            var builder = new GameObject("MegaBook", typeof(MegaBookBuilder));
            builder.transform.SetParent(root.transform, false);
            var handle = canvas.AddComponent<BookBtnHandle>();
            handle.builder = builder.GetComponent<MegaBookBuilder>();
            handle.Go_Back_Btn = Button("BackBtn", canvas.transform);
            handle.Open_Btn = Button("OpenBtn", canvas.transform);
            // The open button's label is found even while inactive.
            handle.btn_Tip = handle.Open_Btn.GetComponentInChildren<Text>(true);
            handle.m_TopCanvas = (RectTransform)UI("TopCanvas", canvas.transform).transform;
            handle.pdfTextTip = Add<Text>("PdfTip", canvas.transform);
            handle.m_BackgroundImage = Add<Image>("Background", canvas.transform);
            // Three background sprites and two sprites for the open button.
            handle.m_bgSprites = new[] { Blank(), Blank(), Blank() };
            handle.openBtnSprites = new[] { Blank(), Blank() };
            // The file browser panel for loading images or a document starts hidden.
            handle.externalPanle = UI("ExternalPanel", canvas.transform, typeof(FileBrowser));
            Button("LoadImagesBtn", handle.externalPanle.transform, handle.HandleLoadImages);
            Button("LoadDocBtn", handle.externalPanle.transform, handle.HandleLoadPdf);
            handle.externalPanle.SetActive(false);
            root.SetActive(true);
        }
    }
}
