/*
 * Runs a colour-sorting tile puzzle in Unity. Start loads the themes from JSON resources and the
 * player data from a file, hooks up the ad and purchase callbacks, and switches into the
 * configured start state. enterLevel builds the tiles, show tiles and row highlighters for a
 * level, and leaveLevel destroys them. The two pointer handlers select two tiles in one row or
 * column, decrement their step counts, push the pair onto an undo stack and start the swapTiles
 * coroutine, which judges loss or win and saves the solution. UI buttons reach OnClickedButton by
 * action string and change currState, which Update reads for the escape key and the undo label.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

using Newtonsoft.Json;


namespace MELRONIX.Colors {
    /// <summary>
    /// Public members are scene objects and assets serialized by Unity, and this class only reads
    /// them. The private fields below hold the running level and tutorial state that every handler
    /// shares, so a handler must leave them consistent for the next one.
    /// </summary>
    public class Game : MonoBehaviour {

        #region CLASS_DATA
        /// <summary>
        /// Stored in currState. Start maps DEFAULT, INTRO and MENU all to MENU. MENUOVERLAY and
        /// GAMEOVERLAY differ only in the state that "MenuClose" returns to: MENU for the first,
        /// GAME for the second.
        /// </summary>
        public enum State {
            DEFAULT,
            INTRO,
            MENU,
            MENUOVERLAY,
            MENULEVEL,
            GAME,
            GAMEOVERLAY,
            TUTORIAL
        }

        public Canvas canvas;

        public GameObject introScreen;
        public GameObject menuScreen;
        public GameObject gameScreen;
        public GameObject tutorialPopupScreen;

        public GameObject tilePrefab;
        public GameObject showTilePrefab;
        public GameObject tileBgPrefab;

        public GameObject topPalette;
        public GameObject topPanel;
        public GameObject leftPanel;
        public GameObject tilesPanel;
        public GameObject highlighterLeft;
        public GameObject highlighterRight;
        public GameObject rightPanel;
        public GameObject bottomPanel;
        public GameObject bottomPalette;
        public GameObject adPanel;
        public GameObject gratsBox;

        public GameObject levelPrevButton;
        public GameObject levelNextButton;
        public UnityEngine.UI.Button undoButton;
        public UnityEngine.UI.Button menuButton;
        public UnityEngine.UI.Button resetButton;
        public GameObject showButton;
        public UnityEngine.UI.Button skipButton;

        /// <summary>
        /// Start sorts these by name. setIconSteps then reads them as blocks of ten, one block per
        /// colour row, at index item*10+steps. For example, row 2 with 3 steps left reads entry 23.
        /// </summary>
        public Texture[] numberSprites;
        /// <summary>
        /// Index 0 is used for volume 0, index 1 for volumes above 0 up to 0.5, and index 2 above
        /// 0.5. Start and the "MenuSound" and "MenuMusic" actions all pick the index this way.
        /// </summary>
        public Sprite[] soundSprites;

        public UnityEngine.UI.Text headphonesText;

        public GameObject mainMenu;
        public GameObject curtain;
        public GameObject tilesCurtain;
        public GameObject titleButton;

        public GameObject levelMenu;
        public GameObject levelSelectScroller;
        public GameObject levelSelectGrids;
        public GameObject levelSelectGridPrefab;
        public GameObject levelSelectButtonPrefab;
        public UnityEngine.UI.Text themeText;
        public Slider themeSlider;

        public GameObject overlayMenu;
        public GameObject infoScreen;
        public GameObject settingsScreen;
        public GameObject iapScreen;
        public GameObject shareScreen;
        public UnityEngine.UI.Button overlayMenuCloseButton;
        public UnityEngine.UI.Text undos1Text;
        public UnityEngine.UI.Text undos2Text;
        public UnityEngine.UI.Text undos3Text;
        public UnityEngine.UI.Image settingsSoundButton;
        public UnityEngine.UI.Image settingsMusicButton;
        public GameObject levelpack1Button;

        public GameObject infobox;
        public GameObject hintbox;
        public GameObject popup;
        public GameObject hand;
        public Texture[] handTextures;
        /// <summary>
        /// Indexed by tutorialCurrPopup, in step with Tutorial.TUTORIAL_POPUPS, every time a
        /// tutorial popup is shown.
        /// </summary>
        public Texture[] illustrationTextures;

        public GameObject undoHintbox;
        public GameObject menuHintbox;
        public GameObject restartHintbox;
        public GameObject showHintbox;
        public GameObject skipHintbox;
        public UnityEngine.UI.Button levelMenuBackButton;

        /// <summary>
        /// Loaded or created in Start and saved with PlayerData.savePlayerData after most changes.
        /// It is null only before Start has run, which is why Update and OnApplicationPause test
        /// it.
        /// </summary>
        PlayerData data;
        string dataPath;
        /// <summary>
        /// Filled in Start in the order of themeNames, and the last entry is the tutorial theme.
        /// setTheme, the "LevelSelectTheme0N" actions and the tutorial code all index this array by
        /// position, so changing that order changes which theme each button opens.
        /// </summary>
        Theme[] themes;
        /// <summary>
        /// Set while a rate-reward dialog is scheduled or open. Without it, Update would call
        /// Invoke again on every frame for as long as data.clickedRate stays true. The dialog
        /// callback clears it.
        /// </summary>
        bool showingRateGameReward= false;

        /// <summary>
        /// Starts at -60 so the first solved level can show an interstitial at once, since
        /// Time.time &gt; -60 + 60 holds for any positive time. After that, interstitials are at
        /// least 60 seconds apart.
        /// </summary>
        float interstitialLastTime = -60.0f;

        #endregion // CLASS_DATA

        #region CLASS_FIELDS
        /// <summary>
        /// Read by Update for the escape key and the undo label, by swapTiles for tutorial and
        /// grats behaviour, and by the pointer and button handlers to tell the tutorial apart from
        /// normal play.
        /// </summary>
        State currState = State.INTRO;

        Theme theme;
        /// <summary>
        /// Side length of the current board. leaveLevel sets it to 0, and enterGame reads 0
        /// together with empty arrays as "no level is built".
        /// </summary>
        int grid;
        /// <summary>
        /// Indexed by the tile's position in the level data, not by its board position. The board
        /// position lives in each Tile's row and col, and swapTiles changes those.
        /// </summary>
        Tile[] tiles = new Tile[ 0 ];
        /// <summary>
        /// Indexed by board position, row*grid+col, and never moved. Each show tile carries the
        /// target colour of its row with alpha 0, so it stays invisible until its "Show" animator
        /// bool is set.
        /// </summary>
        GameObject[] showTiles = new GameObject[ 0 ];
        GameObject[] tilesBg = new GameObject[ 0 ];
        /// <summary>
        /// 0 means no press is registered, 1 means the first tile is pressed, and 2 means the
        /// second tile is pressed. OnPointerUpTile acts only when this is not 0, and
        /// OnApplicationPause uses it to decide which release to replay.
        /// </summary>
        int clickedIdx = 0;
        /// <summary>
        /// The pending selection. The first tile must have steps left, and the second tile must
        /// share a row or a column with the first. OnPointerUpTile clears both fields once it
        /// starts a swap.
        /// </summary>
        Tile clickedFirst = null;
        Tile clickedSecond = null;
        /// <summary>
        /// Undo stack of swapped pairs, newest first. In each pair, first is the tile that was
        /// selected first. enterLevel clears the stack and the "Undo" action pops from it.
        /// </summary>
        Stack<Util.Tuple<Tile, Tile>> moves = new Stack< Util.Tuple<Tile, Tile> > ();
        /// <summary>
        /// True while swapTiles runs. Both pointer handlers ignore input while it is set.
        /// leaveLevel stops the coroutine without clearing it, and enterLevel resets it.
        /// </summary>
        bool isSwapping = false;
        Coroutine swapRoutine = null;
        /// <summary>
        /// Set by swapTiles when a tile with zero steps ends up off its destination row. While it
        /// is set, tile input is blocked until "Undo", "Reset" or a new level clears it.
        /// </summary>
        bool hasLost = false;
        /// <summary>
        /// Set on a tile or show-button press and cleared on release. It lets OnApplicationPause
        /// finish a press that was interrupted by a pause.
        /// </summary>
        bool isPointerDown = false;
        int tutorialCurrPopup = 0;
        /// <summary>
        /// The (row, col) that the tutorial waits for. Special values: (-1,0) waits for
        /// "LevelDone", (-1,1) waits for "Undo", (-1,2) waits for the show-palette button, and
        /// (-1,-1) means no target.
        /// </summary>
        Util.Tuple<int, int> tutorialTileToClick = new Util.Tuple<int, int>( -1, -1 );
        /// <summary>
        /// -1 means the tutorial has not yet reached the first entry of Tutorial.TUTOR_STEPS.
        /// "TutorialOk" runs tutorForeplay in that case and the current step otherwise.
        /// </summary>
        int tutorialCurrStep = -1;

        int DEBUG_objectNoMaterialIdx = 0;
        /// <summary>
        /// In debug builds, Update compares the screen size with these two values and redoes the
        /// layout when it changes.
        /// </summary>
        int DEBUG_lastScreenWidth = Screen.width;
        int DEBUG_lastScreenHeight = Screen.height;

        protected GoTween[] _tmpThemeColorTweens;

        /// <summary>
        /// updateLevelMenu builds the level-select buttons only on its first call, when this is
        /// false. Later calls only recolour and relabel the existing buttons.
        /// </summary>
        [NonSerialized] public bool created = false;
        #endregion // CLASS_FIELDS

        #region CLASS_METHODS
        /// <summary>
        /// Order matters here. The themes and the player data must be loaded before setTheme, and
        /// setTheme must run before the start-state switch, because enterGame reads this.theme and
        /// data.currLevelUuids.
        /// </summary>
        void Start () {
            Application.targetFrameRate = 60;

            // Sorting by name makes the item*10+steps lookup in setIconSteps follow the name order
            // of the textures, whatever order the Inspector array had.
            Array.Sort( numberSprites, delegate( Texture a, Texture b ) {
                return a.name.CompareTo( b.name );
            } );

            // Ads init
            AdController ads= UnitySingletonPersistent<AdController>.Instance;
            // The ad controller is a persistent singleton. Its interstitial events are only logged
            // in this class.
            ads.log= UserConfig.LOG_ADS;
            ads.UseTestAds= UserConfig.UseTestAds;
            ads.Initialize();

            ads.OnInterstitialShown += Instance_OnInterstitialShown;
            ads.OnInterstitialClosed += Instance_OnInterstitialClosed;

            // Iap init
            IAPController iap= UnitySingletonPersistent<IAPController>.Instance;
            // The purchase callbacks below compare short ids such as "undos1". GetFullIapId builds
            // the store ids that are registered here.
            iap.log= UserConfig.LOG_IAP;
            iap.UseSandbox= UserConfig.UseIapSandbox;
            iap.BundleId= "com.example.colors.garden";
            iap.OnInitializeSuccess += this.IAP_OnInitializeSuccess;
            iap.OnProductInfoSuccess += this.IAP_OnProductInfoSuccess;
            iap.OnProductInfoFailed += this.IAP_OnProductInfoFailed;
            iap.OnPurchaseItemSuccess += this.IAP_OnPurchaseItemSuccess;
            iap.OnPurchaseItemFailed += this.IAP_OnPurchaseItemFailed;
            iap.OnRestoreItemSuccess += this.IAP_OnRestoreItemSuccess;

            // product    price  type
            Reign.InAppPurchaseID[] productIds= new [] {
                new Reign.InAppPurchaseID( iap.GetFullIapId("undos1"),        0.99m,  "$", Reign.InAppPurchaseTypes.Consumable ),
                new Reign.InAppPurchaseID( iap.GetFullIapId("undos2"),        1.99m,  "$", Reign.InAppPurchaseTypes.Consumable ),
                new Reign.InAppPurchaseID( iap.GetFullIapId("undos3"),        3.99m,  "$", Reign.InAppPurchaseTypes.Consumable ),
                new Reign.InAppPurchaseID( iap.GetFullIapId("skiplevel"),     0.99m,  "$", Reign.InAppPurchaseTypes.Consumable ),
                new Reign.InAppPurchaseID( iap.GetFullIapId("removeads"),     3.99m,  "$", Reign.InAppPurchaseTypes.NonConsumable ),
                new Reign.InAppPurchaseID( iap.GetFullIapId("levelpack1"),    1.99m,  "$", Reign.InAppPurchaseTypes.NonConsumable )
            };
            // Registers six products: three undo packs and a level skip as consumables, and ad
            // removal and a level pack as non-consumables.
            iap.Initialize( productIds );

            // Theme and data initialization
            string[] themeNames = { "theme00",  "theme01",  "theme02",  "theme03",  "tutorial" };
            // Each theme is a TextAsset of the same name under Resources, deserialized with
            // Json.NET. The order of themeNames fixes the theme indices used elsewhere.
            themes = themeNames.Select( themeName => {
                var res= Resources.Load<TextAsset>( themeName );
                return JsonConvert.DeserializeObject<Theme>( res.text );
            }).ToArray();
            dataPath = Application.persistentDataPath + "/playerInfo.data";
            // A null result starts a fresh PlayerData on the first theme. Any loaded data is
            // migrated and saved straight away.
            data = PlayerData.loadPlayerData(dataPath);
            if( data == null ) {
                data = new PlayerData();
                data.currThemeUuid = themes[ 0 ].id;
            } else {
                // migrate data of older versions
                if( 2 > data.versionMajor ) {
                    // Data older than major version 2 is raised to 2.0. Data at 2.x with a
                    // negative minor version gets minor version 0.
                    data.versionMajor= 2;
                    data.versionMinor= 0;
                } else

                if( data.versionMajor == 2 && 0 > data.versionMinor ) {
                    data.versionMinor= 0;
                }

                // A rate click left pending from an earlier session schedules the reward dialog
                // one second after start. Setting the flag first stops Update from scheduling a
                // second dialog.
                if( data != null && data.clickedRate && !showingRateGameReward ) {
                    showingRateGameReward= true;
                    this.Invoke( "showRateGameReward", 1.0f );
                }
                PlayerData.savePlayerData( data, dataPath );
            }
            // Maps the saved volume to a sprite index. For example, 0.5 gives 1, 0.75 gives 2, and
            // 0 gives 0. The same thresholds are used for sound on the next line.
            int musicIdx = ( data.musicVolume > 0.0f && data.musicVolume <= 0.5f ) ? 1 : ( data.musicVolume > 0.5f ? 2 : 0 );
            this.settingsMusicButton.sprite = this.soundSprites[ musicIdx ];
            int soundIdx = ( data.soundVolume > 0.0f && data.soundVolume <= 0.5f ) ? 1 : ( data.soundVolume > 0.5f ? 2 : 0 );
            this.settingsSoundButton.sprite = this.soundSprites[ soundIdx ];

            // Music player init - music player is already set in Unity
            DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume = data.musicVolume;
            // Applies the saved volumes to MasterAudio before any muting, so UserConfig.MUTE_AUDIO
            // can silence everything afterwards.
            DarkTonic.MasterAudio.MasterAudio.MasterVolumeLevel = data.soundVolume;

            if( UserConfig.MUTE_AUDIO ) {
                DarkTonic.MasterAudio.MasterAudio.MuteEverything();
            }
            // Subscribes an empty handler, so song changes currently have no effect.
            DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController").SongChanged += Game_SongChanged;

            // Load current theme
            if( data.currThemeUuid != themes.Last().id ) {
                // A saved tutorial theme is never restored. Start loads the first theme instead,
                // and otherwise looks up the saved theme by its uuid.
                int themeIdx = Array.FindIndex( themes, theme => theme.id == data.currThemeUuid );
                setTheme( themeIdx );
            } else {
                setTheme( 0 );
            }

            // show button
            EventTrigger.TriggerEvent showPalUp = new EventTrigger.TriggerEvent();
            // The show button's pointer entries are built in code. A press shows the solution
            // palette and a release hides it, both through the "ShowPalette" action.
            EventTrigger.TriggerEvent showPalDn = new EventTrigger.TriggerEvent();
            showPalUp.AddListener(
                ( BaseEventData baseEventData ) => {
                    OnPointerUpButton( baseEventData, "ShowPalette" );
                } );

            showPalDn.AddListener(
                ( BaseEventData baseEventData ) => {
                    OnPointerDownButton( baseEventData, "ShowPalette" );
                } );

            EventTrigger showButtonTrigger= this.showButton.GetComponent<EventTrigger>();
            showButtonTrigger.delegates.Add( new EventTrigger.Entry{ callback=showPalUp, eventID=EventTriggerType.PointerUp } );
            showButtonTrigger.delegates.Add( new EventTrigger.Entry{ callback=showPalDn, eventID=EventTriggerType.PointerDown } );

            // version
            Transform transVersionText = infoScreen.transform.Find( "Content1/VersionText" );
            // The version label is set from fixed numbers, matching the version that the migration
            // above writes.
            transVersionText.GetComponent<Text>().text= string.Format( "Version {0}.{1}", 2, 0 );

            // settings sceen
            this.undos1Text.text= string.Format( "+{0} undos", 20 );
            // These labels match the undo counts granted in the purchase handlers: 20, 100 and
            // 1000.
            this.undos2Text.text= string.Format( "+{0} undos", 100 );
            this.undos3Text.text= string.Format( "+{0} undos", 1000 );

            // make the overlay menu invisible to user
            this.tilesCurtain.SetActive( false );

            RectTransform rtOverlayMenu= this.overlayMenu.GetComponent<RectTransform>();
            // Parks the overlay menu one screen width to the left. showScreen tweens it to zero
            // and "MenuClose" tweens it back to -Screen.width.
            rtOverlayMenu.anchoredPosition= new Vector2( -Screen.width, 0f );

            // to make sure all UI elements are added to layout resolver
            topPanel.SetActive( true );
            bottomPanel.SetActive( true );
            adPanel.SetActive( true );
            topPalette.SetActive( true );
            bottomPalette.SetActive( true );
            tilesPanel.SetActive( true );
            highlighterLeft.SetActive( true );
            highlighterRight.SetActive( true );
            leftPanel.SetActive( true );
            rightPanel.SetActive( true );
            gratsBox.SetActive( true );
            // The hint boxes start hidden. Tutorial.hintTo and the lose branch of swapTiles show
            // them, and leaveLevel and several actions hide them again.
            undoHintbox.SetActive( false );
            menuHintbox.SetActive( false );
            restartHintbox.SetActive( false );
            showHintbox.SetActive( false );
            skipHintbox.SetActive( false );
            hintbox.SetActive( false );

            // Template "Tile" and "ShowTile" children under the tiles panel are deactivated if
            // present, so only tiles instantiated by enterLevel are visible.
            Transform tTile= tilesPanel.transform.Find("Tile");
            Transform tShowTile= tilesPanel.transform.Find("ShowTile");
            if( tTile != null && tTile.gameObject.activeSelf ) {
                tTile.gameObject.SetActive(false);
            }
            if( tShowTile != null && tShowTile.gameObject.activeSelf ) {
                tShowTile.gameObject.SetActive(false);
            }

            if( UserConfig.TUTORIAL_SET_SOLVED ) {
                // Marks the tutorial as done. "MenuPlay" enters the tutorial only while
                // data.tutorialCurrStep is below TUTOR_STEPS.Length-1.
                data.tutorialCurrStep= Tutorial.TUTOR_STEPS.Length - 1;
            }
            // switch into the app's initial state
            introScreen.SetActive( true );
            menuScreen.SetActive( true );
            tutorialPopupScreen.SetActive( false  );
            tilesCurtain.SetActive( false );
            mainMenu.SetActive( true );
            overlayMenu.SetActive( false );
            levelMenu.SetActive( true );
            // Applies UserConfig.APP_STARTSTATE. The MENULEVEL and GAME branches move a saved
            // tutorial theme back to the first theme before use, and TUTORIAL starts at step -1
            // with popup 0.
            switch( UserConfig.APP_STARTSTATE ) {
                case State.DEFAULT:
                case State.INTRO:
                case State.MENU:
                    currState = State.MENU;
                    break;
                case State.MENUOVERLAY:
                    currState = State.MENUOVERLAY;
                    introScreen.SetActive(false);
                    mainMenu.SetActive(true);
                    overlayMenu.SetActive(true);
                    rtOverlayMenu.anchoredPosition= new Vector2( 0.0f, 0.0f );
                    break;
                case State.MENULEVEL:
                    currState = State.MENULEVEL;
                    introScreen.SetActive(false);
                    menuScreen.SetActive(true);
                    mainMenu.SetActive(false);
                    levelMenu.SetActive(true);
                        // in case there is a new theme added where the tutorial is newly set
                        if( data.currThemeUuid == themes.Last().id ) {
                            data.currThemeUuid= themes[0].id;
                        }

                        int themeIdx = Array.FindIndex( themes, theme => theme.id == data.currThemeUuid );
                        // Re-runs setTheme with the possibly corrected uuid. This also tears down
                        // any board and refreshes the level menu.
                        setTheme( themeIdx );

                    break;
                case State.GAME:
                    // in case there is a new theme added where the tutorial is newly set
                    if( data.currThemeUuid == themes.Last().id ) {
                        data.currThemeUuid= themes[0].id;
                    }
                    // Here this.theme is already the one chosen above. enterGame builds that
                    // theme's saved level, because no board exists yet.
                    enterGame();
                    break;
                case State.TUTORIAL:
                    this.tutorialCurrStep= -1;
                    this.tutorialCurrPopup= 0;
                    enterTutorial();
                    break;
            }

            headphonesText.color= Config.MENU_HEADPHONES_FONT_COLOR;
            Text txtTitle= titleButton.GetComponentInChildren<Text>();
            txtTitle.text= "Garden Puzzle";
            titleButton.GetComponentInChildren<Text>().color= Config.MENU_TITLE_FONT_COLOR;
            themeText.color= Config.MENU_LEVELTITLE_FONT_COLOR;
            // Debug builds show the level prev and next buttons and retitle the title button.
            // Other builds hide every object tagged "Debug" except "FPS".
            if( UserConfig.Debug ) {
                UnityEngine.Debug.Log( currState );
                this.levelPrevButton.SetActive( true );
                this.levelNextButton.SetActive( true );
                titleButton.GetComponentInChildren<Text>().text= "DEBUG";
                titleButton.GetComponentInChildren<Text>().color= Color.magenta;

            } else {
                // hide debug objects
                Transform[] trans= canvas.GetComponentsInChildren<Transform>(true);
                // GetComponentsInChildren(true) also returns inactive objects, so tagged objects
                // are hidden even if they start disabled.
                for( int i= 0; i < trans.Length; i++ ) {
                    Transform tran= trans[i];
                    if( tran.tag != "Debug" ) { continue; }

                    if( tran.name == "FPS" ) {
                        tran.gameObject.SetActive( UserConfig.ShowFPS );
                    } else {
                        tran.gameObject.SetActive( false );
                    }
                }
            }
        }

        /// <summary>
        /// Enters play for the current theme. It shows or hides the banner according to data.noads,
        /// switches the menu animator to "InGame" and enables the game buttons. It builds a level
        /// only when none exists, so coming back from the menu to an unfinished board keeps its
        /// moves. On the theme's first level it also schedules five button hints.
        /// </summary>
        void enterGame() {
            currState= State.GAME;

            gameScreen.SetActive( true );
            introScreen.SetActive( false );
            tutorialPopupScreen.SetActive( false  );

            // The banner is hidden for players who bought ad removal. updateTilesLayout leaves no
            // room for it in that case.
            if( data.noads ) {
                UnitySingletonPersistent<AdController>.Instance.HideBanner();
            } else {
                UnitySingletonPersistent<AdController>.Instance.ShowBanner();
            }
            // show menu buttons
            menuScreen.GetComponent<Animator>().ResetTrigger( "LevelMenu" );
            menuScreen.GetComponent<Animator>().ResetTrigger( "MainMenu" );
            menuScreen.GetComponent<Animator>().SetTrigger( "InGame" );
            undoButton.interactable= true;
            menuButton.gameObject.SetActive( true );
            resetButton.interactable= true;
            showButton.GetComponent<EventTrigger>().enabled= true;
            skipButton.gameObject.SetActive( true );

            // load layout
            updateTilesLayout( topPanel, leftPanel, tilesPanel, rightPanel, bottomPanel, adPanel, topPalette, bottomPalette, data.noads );

            // All three conditions hold only after leaveLevel, or before any level was built. An
            // existing board is left untouched.
            if( this.grid == 0 && this.tiles.Length == 0 && this.showTiles.Length == 0 ) {
                // The level comes from the saved uuid for the current theme. setTheme guarantees
                // that key exists.
                Level level= Util.getLevelData( theme.levels, data.currLevelUuids[data.currThemeUuid] );
                this.enterLevel( level );

                // show initial hints for first level
                if( level.id == this.theme.levels[0].id ) {
                    // The five hints differ only in their target and their last argument, which
                    // rises in steps of 0.5 from 1.0 to 3.0.
                    Tutorial.hintTo( this.undoHintbox, "undo", this.undoButton.GetComponentInChildren<Image>().GetComponent<RectTransform>(),
                        -1.0f, -0.25f, 3.0f, 1.0f );
                    Tutorial.hintTo( this.menuHintbox, "menu", this.menuButton.GetComponentInChildren<Image>().GetComponent<RectTransform>(),
                        -1.0f, -0.25f, 3.0f, 1.5f );
                    Tutorial.hintTo( this.restartHintbox, "restart", this.resetButton.GetComponentInChildren<Image>().GetComponent<RectTransform>(),
                        -1.0f, -0.25f, 3.0f, 2.0f );
                    Tutorial.hintTo( this.showHintbox, "show solution", this.showButton.GetComponentInChildren<Image>().GetComponent<RectTransform>(),
                        1.0f, 0.3f, 3.0f, 2.5f );
                    Tutorial.hintTo( this.skipHintbox, "skip level", this.skipButton.GetComponentInChildren<Image>().GetComponent<RectTransform>(),
                        1.0f, 0.3f, 3.0f, 3.0f );
                }
            }
        }

        /// <summary>
        /// Always plays the last theme's first level. Unlike enterGame, it tears down and rebuilds
        /// the board every time. Undo, reset and show are disabled and skip is hidden; later
        /// tutorial steps enable undo and show when the target calls for them. It ends by showing
        /// the popup at tutorialCurrPopup.
        /// </summary>
        void enterTutorial() {
            Util.log( String.Format( "tutorialCurrStep={0} tutorialCurrPopup={1}", this.tutorialCurrStep, this.tutorialCurrPopup ), UserConfig.LOG_TUTORIAL );

            currState= State.TUTORIAL;
            gameScreen.SetActive( true );
            introScreen.SetActive( false );
            tutorialPopupScreen.SetActive( true );
            menuScreen.GetComponent<Animator>().ResetTrigger( "LevelMenu" );
            menuScreen.GetComponent<Animator>().ResetTrigger( "MainMenu" );
            menuScreen.GetComponent<Animator>().SetTrigger( "InGame" );

            // always use last theme for tutorial
            theme= themes.Last();

            // set theme to initial level
            data.currThemeUuid= theme.id;
            // Overwrites the tutorial theme's saved level, so every tutorial run begins at its
            // first level.
            data.currLevelUuids[ theme.id ]= theme.levels[0].id;

            // Locks the controls that the tutorial has not taught yet. OnPointerUpTile and the
            // "Undo" action unlock undo and show once the step target asks for them.
            undoButton.interactable= false;
            menuButton.gameObject.SetActive( true );
            resetButton.interactable= false;
            showButton.GetComponent<EventTrigger>().enabled= false;
            skipButton.gameObject.SetActive( false );

            // in case we want to skip the tutorial automatically due to debugging/testing
            if( UserConfig.TUTORIAL_SKIP_STEP0 ) {
                // A test switch that starts at step 0, popup 1, on the tutorial theme's second
                // level.
                this.tutorialCurrStep= 0;
                this.tutorialCurrPopup= 1;
                data.currLevelUuids[ theme.id ]= theme.levels[1].id;
            }

            // leaveLevel has to run before enterLevel, because enterLevel replaces the tile arrays
            // without destroying the old objects.
            leaveLevel();
            Level level= Util.getLevelData( theme.levels, data.currLevelUuids[data.currThemeUuid] );
            enterLevel( level );

            // load layout
            updateTilesLayout( topPanel, leftPanel, tilesPanel, rightPanel, bottomPanel, adPanel, topPalette, bottomPalette, data.noads );

            // switch to first tutorial step
            Tutorial.TUTORIAL_POPUPS[this.tutorialCurrPopup]( this.popup, this.tutorialPopupScreen.GetComponent<Animator>(), illustrationTextures[this.tutorialCurrPopup] );
        }

        /// <summary>
        /// Does nothing. It is subscribed in Start.
        /// </summary>
        private void Game_SongChanged( string newSongName ) {
        }

        /// <summary>
        /// Splits the screen into anchor bands: a top strip, a square tile area with side columns,
        /// a bottom strip, and an ad strip at the very bottom. For 720x1280 with ads, the tile size
        /// is 1280-64-64-54 = 1098, which is over 720-60, so it becomes 660. The remaining
        /// (1280-128-54-660)/2 = 219 pixels go to both the top and bottom strips, making each 283.
        /// For 1280x720, the tile size is 538 and each side column gets (1280-538)/2 = 371 pixels.
        /// </summary>
        void updateTilesLayout( GameObject topPanel, GameObject leftPanel, GameObject tilesPanel, GameObject rightPanel,
                                GameObject bottomPanel, GameObject adPanel, GameObject topPalette, GameObject btmPalette, bool noads ) {
            RectTransform rtTopPanel= topPanel.GetComponent<RectTransform>();
            RectTransform rtLeftPanel= leftPanel.GetComponent<RectTransform>();
            RectTransform rtTilesPanel= tilesPanel.GetComponent<RectTransform>();
            RectTransform rtRightPanel= rightPanel.GetComponent<RectTransform>();
            RectTransform rtBottomPanel= bottomPanel.GetComponent<RectTransform>();
            RectTransform rtAdPanel= adPanel.GetComponent<RectTransform>();
            RectTransform rtTopPalette= topPalette.GetComponent<RectTransform>();
            RectTransform rtBtmPalette= btmPalette.GetComponent<RectTransform>();

            // Reads this.data.noads. The ad strip is 54 pixels high when ads are on and 0
            // otherwise. The top and bottom strips start at 64 pixels, and each side column starts
            // at 30.
            float adHeight= this.data.noads ? 0 : 54;
            float topHeightAbs= 64f;
            float bottomHeightAbs= 64f;
            float horiBtnHeigt= 30f;
            // calc quadratic area in the middle
            float tileSize= Screen.height - topHeightAbs - bottomHeightAbs - adHeight;
            // On tall screens the width limits the square. The spare height is shared equally
            // between the top and bottom strips.
            if( tileSize > Screen.width - (2.0f * horiBtnHeigt) ) {
                tileSize= Screen.width - (2.0f * horiBtnHeigt);
                float remaining= (Screen.height - topHeightAbs - bottomHeightAbs - adHeight - tileSize) / 2.0f;
                topHeightAbs+= remaining;
                bottomHeightAbs+= remaining;
            } else {
                // On wide screens the height limits the square, and the side columns absorb the
                // spare width.
                horiBtnHeigt= (Screen.width - tileSize) / 2.0f;
            }

            // Converts the pixel sizes to fractions of the screen, because the panels are placed
            // by anchors from 0 to 1.
            float topHeight= topHeightAbs / Screen.height;
            float bottomHeight= bottomHeightAbs / Screen.height;
            float adHeightRel= adHeight / Screen.height ;
            float horiBtnWidth= horiBtnHeigt / Screen.width;

            // top
            rtTopPanel.anchorMin= new Vector2( 0.0f, 1.0f-topHeight );
            rtTopPalette.anchorMin= new Vector2( 0.0f, 1.0f-topHeight );

            // Both side columns and the tile area span vertically from the top of the bottom strip
            // plus the ad strip up to the bottom of the top strip.
            rtLeftPanel.anchorMin= new Vector2( 0.0f, bottomHeight+adHeightRel );
            rtRightPanel.anchorMin= new Vector2( 1.0f-horiBtnWidth, bottomHeight+adHeightRel );

            rtTilesPanel.anchorMin= new Vector2( horiBtnWidth, bottomHeight+adHeightRel );
            rtBottomPanel.anchorMin= new Vector2( 0.0f, adHeightRel );

            rtAdPanel.anchorMin= new Vector2( 0.0f, 0.0f );

            rtTilesPanel.anchorMax= new Vector2( 1.0f-horiBtnWidth, 1.0f-topHeight );
            rtLeftPanel.anchorMax= new Vector2( horiBtnWidth, 1.0f-topHeight );
            rtRightPanel.anchorMax= new Vector2( 1.0f, 1.0f-topHeight );
            rtBottomPanel.anchorMax= new Vector2( 1.0f, bottomHeight+adHeightRel );
            rtBtmPalette.anchorMax= new Vector2( 1.0f, bottomHeight+adHeightRel );
            rtAdPanel.anchorMax= new Vector2( 1.0f, adHeightRel );

            // Once the anchors are set, the top and bottom panels become transparent, and the ad
            // panel and both palettes are deactivated.
            topPanel.GetComponent<RawImage>().color= Color.clear;
            bottomPanel.GetComponent<RawImage>().color= Color.clear;
            adPanel.SetActive( false );
            topPalette.SetActive( false );
            bottomPalette.SetActive( false );
        }
        #endregion // CLASS_METHODS

        #region IAP_UPDATE
        /// <summary>
        /// Shows a message box for any failed purchase. Nothing is granted and nothing is saved.
        /// </summary>
        private void IAP_OnPurchaseItemFailed( string itemId ) {
            Util.log( "Game.cs: IAP_OnPurchaseItemFailed callback:" + itemId, UserConfig.LOG_IAP );
            Reign.MessageBoxManager.Show( "Ouch", "Something went wrong, please try again. Thank you for your patience!" );
        }

        /// <summary>
        /// Grants by short id: 20, 100 or 1000 undos; a level skip; ad removal (under either of two
        /// ids); or the level pack. A thank-you box is shown first. The data is saved at the end
        /// for any id, including an id that matches none of these.
        /// </summary>
        private void IAP_OnPurchaseItemSuccess( string itemId ) {
            Util.log( "Game.cs: IAP_OnPurchaseItemSuccess callback:" + itemId, UserConfig.LOG_IAP );
            Reign.MessageBoxManager.Show( "Thanks!", "Thank you for your purchase and thus supporting further development. Have fun with it!" );
            if( itemId == "undos1" )        { data.undos+= 20; } else
            if( itemId == "undos2" )        { data.undos+= 100; } else
            if( itemId == "undos3" )        { data.undos+= 1000; } else
            if( itemId == "skiplevel" ) {
                // The level is marked SKIPPED before moving on, so getLastUnlockedLevelIndex
                // counts it. On a theme's last level, getLevelNext returns null and the board
                // stays on the skipped level.
                data.levelInfos[ data.currLevelUuids[data.currThemeUuid] ]= LevelInfo.SKIPPED;
                string nextUuid= Util.getLevelNext( theme.levels, data.currLevelUuids[data.currThemeUuid] );

                if( nextUuid != null ) {
                    data.currLevelUuids[data.currThemeUuid]= nextUuid;
                    leaveLevel();
                    Level level= Util.getLevelData( theme.levels, nextUuid );
                    enterLevel( level );
                }
            } else
            if( itemId == "removeads" || itemId == "removeads1" ) {
                data.noads= true;
                // The layout is redone because the ad strip shrinks to zero height once data.noads
                // is set.
                updateTilesLayout( topPanel, leftPanel, tilesPanel, rightPanel, bottomPanel, adPanel, topPalette, bottomPalette, data.noads );
                UnitySingletonPersistent<AdController>.Instance.HideBanner();
            } else
            if( itemId == "levelpack1" ) {
                data.levelpack1= true;
                // Recolours the level menu and shows the level-pack button. "LevelSelectTheme03"
                // checks data.levelpack1 before opening theme 3.
                this.updateLevelMenu();
            }
            PlayerData.savePlayerData( this.data, dataPath );
        }

        /// <summary>
        /// Applies the same grants as a purchase, without the thank-you box, and saves afterwards.
        /// </summary>
        private void IAP_OnRestoreItemSuccess( string itemId ) {
            Util.log( "Game.cs: IAP_OnRestoreItemSuccess callback:" + itemId, UserConfig.LOG_IAP );
            if( itemId == "undos1" )        { data.undos+= 20; } else
            if( itemId == "undos2" )        { data.undos+= 100; } else
            if( itemId == "undos3" )        { data.undos+= 1000; } else
            if( itemId == "skiplevel" ) {
                // Same skip handling as in the purchase path: mark SKIPPED, then move to the next
                // level if there is one.
                data.levelInfos[ data.currLevelUuids[data.currThemeUuid] ]= LevelInfo.SKIPPED;
                string nextUuid= Util.getLevelNext( theme.levels, data.currLevelUuids[data.currThemeUuid] );

                if( nextUuid != null ) {
                    data.currLevelUuids[data.currThemeUuid]= nextUuid;
                    leaveLevel();
                    Level level= Util.getLevelData( theme.levels, nextUuid );
                    enterLevel( level );
                }
            } else
            if( itemId == "removeads" || itemId == "removeads1" ) {
                data.noads= true;
                updateTilesLayout( topPanel, leftPanel, tilesPanel, rightPanel, bottomPanel, adPanel, topPalette, bottomPalette, data.noads );
                UnitySingletonPersistent<AdController>.Instance.HideBanner();
            } else
            if( itemId == "levelpack1" ) {
                data.levelpack1= true;
                this.updateLevelMenu();
            }
            PlayerData.savePlayerData( this.data, dataPath );
        }

        /// <summary>
        /// Only logs the failure.
        /// </summary>
        private void IAP_OnProductInfoFailed( Reign.InAppPurchaseInfo[] productInfos ) {
            Util.log( "Game.cs: IAP_OnProductInfoFailed callback.", UserConfig.LOG_IAP );
        }

        /// <summary>
        /// Logs each product id that the store returned.
        /// </summary>
        private void IAP_OnProductInfoSuccess( Reign.InAppPurchaseInfo[] productInfos ) {
            Util.log( "Game.cs: IAP_OnProductInfoSuccess callback:", UserConfig.LOG_IAP );
            foreach( var info in productInfos ) {
                Util.log( "product:" + info.ID, UserConfig.LOG_IAP );
            }
        }

        private void IAP_OnInitializeSuccess() {
            Util.log( "Game.cs: IAP_OnInitializeSuccess callback.", UserConfig.LOG_IAP );
        }

        #endregion // IAP_UPDATE

        #region ADS_UPDATE
        /// <summary>
        /// The interstitial events only log, and they use the purchase log flag.
        /// </summary>
        void Instance_OnInterstitialClosed() {
            Util.log( "Game.cs: Instance_OnInterstitialClosed callback.", UserConfig.LOG_IAP );
        }

        void Instance_OnInterstitialShown() {
            Util.log( "Game.cs: InterstitialShown callback.", UserConfig.LOG_IAP );
        }
        #endregion // ADS_UPDATE



        /// <summary>
        /// Coroutine that waits delay seconds and then sets the text.
        /// </summary>
        System.Collections.IEnumerator setEaseText( Text text, string str, float delay ) {
            yield return new WaitForSeconds( delay );
            text.text= str;
        }

        /// <summary>
        /// On Ok, sets rated and clickedRate, saves and opens the store review page. Update then
        /// sees clickedRate and schedules showRateGameReward one second later.
        /// </summary>
        void showRateGame() {
            Reign.MessageBoxManager.Show(   "Rate Game",
                                            Config.GAME_RATEGAME_MSG,
                                            Reign.MessageBoxTypes.OkCancel,
                                            ( Reign.MessageBoxResult result ) => {
                                                if( result == Reign.MessageBoxResult.Ok ) {
                                                    data.rated= true;
                                                    data.clickedRate = true;
                                                    PlayerData.savePlayerData( this.data, dataPath );
                                                    Reign.MarketingManager.OpenStoreForReview( Config.GAME_MARKETLINKS );
                                                }
                                            } );
        }

        /// <summary>
        /// Reached through Invoke by its name, so renaming the method breaks the scheduling in
        /// Start and Update. Any button clears showingRateGameReward, but only Ok clears
        /// clickedRate and adds 5 undos. After Cancel, Update schedules the dialog again.
        /// </summary>
        void showRateGameReward() {
            Reign.MessageBoxManager.Show(   "Rate reward",
                                            Config.GAME_RATEGAME_REWARD_MSG,
                                            Reign.MessageBoxTypes.Ok,
                                            ( Reign.MessageBoxResult result ) => {
                                                showingRateGameReward= false;
                                                if( result == Reign.MessageBoxResult.Ok ) {
                                                    data.clickedRate = false;
                                                    data.undos+= 5;
                                                    PlayerData.savePlayerData( this.data, dataPath );
                                                }
                                            } );
        }

        #region UPDATE
        /// <summary>
        /// Runs every frame. It refreshes the undo label, checks for a pending rate reward, redoes
        /// the layout on resize in debug builds, and turns the escape key into the matching
        /// on-screen button.
        /// </summary>
        void Update () {
            if( currState == State.GAME || currState == State.TUTORIAL || currState == State.GAMEOVERLAY ) {
                // Refreshed every frame in the play states, so any change to data.undos shows up
                // without explicit label updates.
                this.undoButton.GetComponentInChildren<Text>().text= string.Empty + data.undos;
            }

            // rate game reward
            if( data != null && data.clickedRate && !showingRateGameReward ) {
                // The flag is set before scheduling so the check above fails on the following
                // frames until the dialog callback clears it.
                showingRateGameReward= true;
                PlayerData.savePlayerData( this.data, dataPath );
                this.Invoke( "showRateGameReward", 1.0f );
            }

            if( UserConfig.Debug ) {
                if( DEBUG_lastScreenWidth != Screen.width || DEBUG_lastScreenHeight != Screen.height ) {
                    Util.log( "Screen size changed, updating layout", UserConfig.LOG_UI );
                    updateTilesLayout( topPanel, leftPanel, tilesPanel, rightPanel, bottomPanel, adPanel, topPalette, bottomPalette, data.noads );
                    DEBUG_lastScreenWidth= Screen.width;
                    DEBUG_lastScreenHeight= Screen.height;
                }
            }

            // Escape acts through each screen's own button. OnPointerClick runs that button's
            // onClick, so the same action code runs as for a tap.
            if( Input.GetKeyUp( KeyCode.Escape ) ) {
                switch( currState ) {
                    case State.MENU: {
                        // Only the main menu asks to quit. Application.Quit runs only when the
                        // player confirms with Ok.
                        Reign.MessageBoxManager.Show( "Quit Garden Puzzle?", "Do you really want to quit Garden Puzzle?", Reign.MessageBoxTypes.OkCancel,
                            delegate( Reign.MessageBoxResult result ) {
                                if( result == Reign.MessageBoxResult.Ok ) {
                                    Application.Quit();
                                }
                            }
                        );
                    }
                        break;

                    case State.MENUOVERLAY:
                    case State.GAMEOVERLAY:
                        this.overlayMenuCloseButton.OnPointerClick(new PointerEventData(EventSystem.current));
                        break;

                    case State.MENULEVEL:
                        this.levelMenuBackButton.OnPointerClick( new PointerEventData(EventSystem.current) );
                        break;

                    case State.GAME:
                        this.menuButton.OnPointerClick(new PointerEventData(EventSystem.current));
                        break;
                    case State.TUTORIAL:
                        this.menuButton.OnPointerClick(new PointerEventData(EventSystem.current));
                        break;

                    default:
                        // Any other state, such as DEFAULT or INTRO, only logs a warning.
                        Debug.LogWarning( "Pat/Sam: in Update.InputGetKeyUp( Escape ) currState=" + currState.ToString() + " not handled" );
                        break;
                }
            }
        }

        /// <summary>
        /// Before replacing the icon, the current texture is copied to "IconOld". The new texture
        /// is numberSprites[item*10+steps], and steps outside 0 to numberSprites.Length-1 leave
        /// both icons unchanged. On grids larger than 3 the icon holder is scaled to grid/3: 4
        /// gives about 1.33 and 6 gives 2.
        /// </summary>
        void setIconSteps( GameObject tileGO, int item, int steps, int grid ) {
            // change icons and scale
            RawImage icon= tileGO.transform.Find("IconHolder/Icon").GetComponent<RawImage>();
            RawImage iconOld= tileGO.transform.Find("IconHolder/IconOld").GetComponent<RawImage>();
            if( steps >= 0 && steps < numberSprites.Length ) {
                iconOld.texture= icon.texture;
                icon.texture= numberSprites[ item*10 + steps ];
            }

            if( grid > 3 ) {
                // 0.33333 / (1/grid) equals grid/3. This keeps the icon at the size it has on a
                // 3x3 grid.
                float iconScale= 0.33333f / ( 1.0f / grid );
                tileGO.transform.Find("IconHolder").localScale= new Vector3( iconScale, iconScale, 1.0f );
            }
        }
        #endregion // UPDATE

        #region TILES_ENTER_LEAVE
        /// <summary>
        /// Will create level in "above" UI area.
        /// </summary>
        /// <param name="level"></param>
        /// <remarks>
        /// First loop: Create show tiles with the color of their row.
        /// Second loop: Create tiles and hook up their pointer events.
        /// Third loop: Position and color the highlighters.
        /// </remarks>
        void enterLevel( Level level, bool isFirst= false ) {
            isSwapping= false;
            hasLost= false;
            moves.Clear();
            clickedIdx= 0;
            clickedFirst= null; clickedSecond= null;

            // The palette images start disabled. The bottom palette gets the colour of row 0, and
            // the top palette gets the colour of the last row.
            Image bottomPalette= this.bottomPalette.GetComponent<Image>();
            Image topPalette= this.topPalette.GetComponent<Image>();

            bottomPalette.enabled= false;
            topPalette.enabled= false;

            bottomPalette.color= level.colors[0];
            topPalette.color= level.colors[level.grid-1];

            // Each array gets one slot per board cell. tilesBg is sized but not filled in this
            // method.
            tiles= new Tile[ level.grid * level.grid ];
            showTiles= new GameObject[ level.grid * level.grid ];
            tilesBg= new GameObject[ level.grid * level.grid ];
            grid= level.grid;

            // FIRST loop
            for( int colorIdx= 0; colorIdx < level.tiles.Length; colorIdx++ ) {
                // Both operands are int, so this is integer division and FloorToInt has nothing to
                // round. On a 4-grid, index 6 gives row 1 and column 2.
                int row= Mathf.FloorToInt( colorIdx / grid );
                int col= colorIdx % grid;

                Util.Tuple<Vector2, Vector2> anchors= Util.rowcolToAnchor( row, col, level.grid );

                GameObject showTile= Instantiate( showTilePrefab ) as GameObject;
                showTile.name= "ShowTile " + colorIdx; 
                RectTransform rtShowTile= showTile.GetComponent<RectTransform>();
                Image imgShowTile= showTile.GetComponent<Image>();
                rtShowTile.SetParent( this.tilesPanel.transform, true );
                rtShowTile.localScale= Vector3.one;
                rtShowTile.anchorMin= anchors.first;
                rtShowTile.anchorMax= anchors.second;
                rtShowTile.offsetMin= Vector2.zero;
                rtShowTile.offsetMax= Vector2.zero;
                // Alpha 0 hides the show tile while keeping its row colour for when the palette is
                // shown.
                imgShowTile.color= new Color32( level.colors[row].r, level.colors[row].g, level.colors[row].b, 0 );

                showTiles[colorIdx]= showTile;

            }

            // SECOND loop
            for( int i= 0; i < level.tiles.Length; i++ ) {
                // i / grid picks the tile's colour block and icon block, and it is passed to Tile.
                // For example, on a 3-grid, data tiles 0 to 2 are colour 0 and tiles 3 to 5 are
                // colour 1. Later icon updates pass destRow in this position.
                int gridIdx= i / level.grid;
                // The starting cell comes from the level data, so a tile can start anywhere on the
                // board. Its colour depends only on its index.
                int row= level.tiles[i].row;
                int col= level.tiles[i].col;
                int steps= level.tiles[i].steps;

                GameObject tile= Instantiate( tilePrefab ) as GameObject;
                tile.name= string.Format( "Tile #{0} {1}/{2}",i, row, col );
                RectTransform rtTile= tile.GetComponent<RectTransform>();
                Image imgTile= tile.transform.FindChild("Panel").GetComponent<Image>();
                EventTrigger eventTring= tile.GetComponent<EventTrigger>();
                GameObject debugText= tile.transform.FindChild("DebugText").gameObject;
                // Parented under the tiles panel, so its anchors are fractions of the square tile
                // area.
                rtTile.SetParent( this.tilesPanel.transform, true );

                Util.Tuple<Vector2, Vector2> anchors= Util.rowcolToAnchor( row, col, level.grid );

                rtTile.anchorMin= anchors.first;
                rtTile.anchorMax= anchors.second;
                rtTile.offsetMin= Vector2.zero;
                rtTile.offsetMax= Vector2.zero;
                imgTile.color= level.colors[ gridIdx ];

                // The shadow is hidden on every tile when the level is built.
                tile.transform.FindChild("Shadow").GetComponent<Image>().gameObject.SetActive( false );
                // set only right icon
                setIconSteps( tile, gridIdx, steps, grid );

                // Every Tile starts here with its data row and column, its step count, its colour
                // row and its button object.
                Tile tileObj= new Tile( row, col, steps, gridIdx, tile );
                tiles[i]= tileObj;

                // The listeners capture tileObj, which is declared inside the loop, so each
                // closure keeps its own tile. The handlers therefore get the Tile itself, whose
                // row and col stay current after swaps.
                EventTrigger.TriggerEvent up= new EventTrigger.TriggerEvent();
                EventTrigger.TriggerEvent dn= new EventTrigger.TriggerEvent();
                up.AddListener(
                    ( BaseEventData baseEventData ) => {
                        OnPointerUpTile( baseEventData, tileObj );
                    } );
                dn.AddListener(
                    ( BaseEventData baseEventData ) => {
                        OnPointerDownTile( baseEventData, tileObj );
                    } );
                eventTring.delegates.Add( new EventTrigger.Entry{ callback=up, eventID=EventTriggerType.PointerUp } );
                eventTring.delegates.Add( new EventTrigger.Entry{ callback=dn, eventID=EventTriggerType.PointerDown } );

                // In debug builds each tile shows its data index. Otherwise the text object is
                // deactivated.
                if( UserConfig.Debug ) {
                    debugText.GetComponent<Text>().text= i.ToString();
                } else {
                    debugText.SetActive( false );
                }
            }

            // THIRD loop
            // stretch highlighters
            Image[] icLeftH= this.leftPanel.GetComponentsInChildren<Image>(true);
            Image[] icRightH= this.rightPanel.GetComponentsInChildren<Image>(true);
            Image[] icLeftV= this.highlighterLeft.GetComponentsInChildren<Image>(true);
            Image[] icRightV= this.highlighterRight.GetComponentsInChildren<Image>(true);
            // There are seven highlighter slots, 0 to 6, in each of the four groups. Slot i is
            // used when i > 6-grid and covers row 6-i. On a 4-grid, slots 6, 5, 4 and 3 cover rows
            // 0 to 3, each anchored to a quarter of the height, and slots 2 to 0 are hidden. The
            // vertical highlighters are coloured and anchored but stay inactive.
            for( int i= 6; i >= 0; i-- ) {
                // index of proper highlighter
                int iRev= 6-i;
                if( i > 6-grid ) {
                    icLeftH[i].gameObject.SetActive( true );
                    icRightH[i].gameObject.SetActive( true );
                    icLeftV[i].gameObject.SetActive( false );
                    icRightV[i].gameObject.SetActive( false );
                    icLeftH[i].color= level.colors[iRev];
                    icRightH[i].color= level.colors[iRev];
                    icLeftV[i].color= level.colors[iRev];
                    icRightV[i].color= level.colors[iRev];
                    icLeftH[i].rectTransform.anchorMin= new Vector2( 0.0f, (float)iRev/level.grid );
                    icRightH[i].rectTransform.anchorMin= new Vector2( 0.0f, (float)iRev/level.grid );
                    icLeftV[i].rectTransform.anchorMin= new Vector2( 0.0f, (float)iRev/level.grid );
                    icRightV[i].rectTransform.anchorMin= new Vector2( 0.0f, (float)iRev/level.grid );
                    icLeftH[i].rectTransform.anchorMax= new Vector2( 1.0f, (float)(iRev+1)/level.grid );
                    icRightH[i].rectTransform.anchorMax= new Vector2( 1.0f, (float)(iRev+1)/level.grid );
                    icLeftV[i].rectTransform.anchorMax= new Vector2( 1.0f, (float)(iRev+1)/level.grid );
                    icRightV[i].rectTransform.anchorMax= new Vector2( 1.0f, (float)(iRev+1)/level.grid );
                } else {
                    icLeftH[i].gameObject.SetActive( false );
                    icRightH[i].gameObject.SetActive( false );
                    icLeftV[i].gameObject.SetActive( false );
                    icRightV[i].gameObject.SetActive( false );
                }
            }

            // Runs by method name one second later. If leaveLevel empties showTiles first, that
            // call loops over nothing.
            Invoke( "bringShowTilesToFront", 1.0f );
        }

        /// <summary>
        /// UI objects later among their siblings draw on top. Calling SetAsLastSibling on each show
        /// tile in turn puts them all above the tiles, in array order.
        /// </summary>
        public void bringShowTilesToFront() {
            foreach( var showTile in showTiles ) {
                showTile.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Tears down the board: it stops a running swap, destroys the tile buttons, show tiles and
        /// backgrounds, hides every hint box and empties the arrays. grid set to 0 is the signal
        /// enterGame reads as "no level is built". The moves stack and isSwapping are not touched
        /// here; enterLevel resets them.
        /// </summary>
        void leaveLevel() {
            // swapTiles is started from its enumerator, so it is stopped by the handle, not by name.
            if( swapRoutine != null ) StopCoroutine( swapRoutine );
            // Each Tile's button is its instantiated GameObject, so destroying it removes the
            // whole tile, including its pointer listeners.
            foreach( Tile tile in tiles ) {
                Destroy( tile.button );
            }
            foreach( GameObject show in showTiles ) {
                Destroy( show );
            }
            foreach( GameObject bg in tilesBg ) {
                Destroy( bg );
            }

            this.hintbox.SetActive( false );
            this.undoHintbox.SetActive( false );
            this.menuHintbox.SetActive( false );
            this.restartHintbox.SetActive( false );
            this.showHintbox.SetActive( false );
            this.skipHintbox.SetActive( false );

            // grid is set to 0 together with the empty arrays, which is the exact combination that
            // enterGame tests before building a level.
            this.grid= 0;
            tiles= new Tile[ 0 ];
            showTiles= new GameObject[ 0 ];
            tilesBg= new GameObject[ 0 ];
        }
        #endregion // TILES_ENTER_LEAVE

        #region SWAP
        /// <summary>
        /// Animates two tiles into each other's cells by interpolating their anchors.
        /// rowcolToAnchor is called with fractional rows and columns here. Only after the animation
        /// does it swap row and col, then judge each tile, check for a win or a loss, and refresh
        /// both icons. "Undo" replays the same coroutine, and because the swap is symmetric it
        /// moves the pair back.
        /// </summary>
        IEnumerator swapTiles( Tile firstTile, Tile secondTile, float swapDuration ) {
            isSwapping= true;

            RectTransform firstRect= firstTile.button.GetComponent<RectTransform>();
            RectTransform secondRect= secondTile.button.GetComponent<RectTransform>();

            float t= 0.0f;
            do {
                t+= Time.deltaTime;
                // The 0.2 divisor is fixed and does not depend on swapDuration. At t = 0.1, f =
                // 0.5, so tiles from rows 0 and 2 both sit at row 1. The do-while runs at least
                // one frame.
                float f= Mathf.Min(t/0.2f, 1.0f);

                Util.Tuple<Vector2, Vector2> firstAnchor= Util.rowcolToAnchor( firstTile.row+f*(secondTile.row-firstTile.row), firstTile.col+f*(secondTile.col-firstTile.col), grid );
                Util.Tuple<Vector2, Vector2> secondAnchor= Util.rowcolToAnchor( secondTile.row+f*(firstTile.row-secondTile.row), secondTile.col+f*(firstTile.col-secondTile.col), grid );

                firstRect.anchorMin= firstAnchor.first;
                firstRect.anchorMax= firstAnchor.second;

                secondRect.anchorMin= secondAnchor.first;
                secondRect.anchorMax= secondAnchor.second;
                yield return null;
            } while( t <= swapDuration );

            // The tutorial enlarges show tiles on a press. They are set back to normal size once
            // the swap has finished moving.
            if( currState == State.TUTORIAL ) {
                foreach( var showTile in showTiles ) {
                    showTile.transform.localScale= new Vector3( 1.0f, 1.0f, 1.0f );
                }
            }

            // swap tile positions
            int col= firstTile.col;
            // The data positions change only after the animation. During the animation the
            // handlers are blocked by isSwapping, so no input sees half-swapped positions.
            int row= firstTile.row;
            firstTile.col= secondTile.col;
            firstTile.row= secondTile.row;
            secondTile.col= col;
            secondTile.row= row;

            // Each tile is judged separately. With steps left, it gets "Swapped". With 0 steps on
            // its destination row, it gets "Correct" and its panels are hidden. With 0 steps on
            // any other row, it gets "Wrong" and hasLost is set. Only the row is compared with the
            // destination, not the column.
            bool isFirstWrong= false;
            bool isSecondWrong= false;
            if( firstTile.steps > 0 ) {
                firstTile.button.GetComponent<Animator>().SetTrigger( "Swapped" );
            } else if( firstTile.row == firstTile.destRow ) {
                Util.log( "first tile is correct", UserConfig.LOG_GAME );
                firstTile.button.GetComponent<Animator>().SetTrigger( "Correct" );
                firstTile.button.transform.FindChild("Panel").gameObject.SetActive( false );
                firstTile.button.transform.FindChild("PanelWrong").gameObject.SetActive( false );
            } else {
                Util.log( "first tile is wrong", UserConfig.LOG_GAME );
                firstTile.button.GetComponent<Animator>().SetTrigger( "Wrong" );
                hasLost= true;
                isFirstWrong= true;
            }

            if( secondTile.steps > 0 ) {
                secondTile.button.GetComponent<Animator>().SetTrigger( "Swapped" );
            } else if( secondTile.row == secondTile.destRow ) {
                Util.log( "second tile is correct", UserConfig.LOG_GAME );
                secondTile.button.GetComponent<Animator>().SetTrigger( "Correct" );
                secondTile.button.transform.FindChild("Panel").gameObject.SetActive( false );
                secondTile.button.transform.FindChild("PanelWrong").gameObject.SetActive( false );
            } else {
                Util.log( "second tile is wrong", UserConfig.LOG_GAME );
                secondTile.button.GetComponent<Animator>().SetTrigger( "Wrong" );
                hasLost= true;
                isSecondWrong= true;
            }

            // A win requires every tile to be out of steps and every tile to sit on its
            // destination row. The scan covers all tiles, not just the two that were swapped.
            if( !hasLost ) {
                bool isAllSteps= true;
                foreach( Tile tile in tiles ) {
                    if( tile.steps != 0 ) {
                        isAllSteps= false;
                        break;
                    }
                }

                if( isAllSteps ) {
                    bool isAllCorrect= true;
                    foreach( Tile tile in tiles ) {
                        if( tile.row != tile.destRow ) {
                            isAllCorrect= false;
                            break;
                        }
                    }

                    if( isAllCorrect ) {
                        Text gratsText= gratsBox.GetComponentInChildren<Text>();
                        if( currState == State.TUTORIAL ) {
                            // In the tutorial the message comes from the current popup's index.
                            // Otherwise a random entry is used; the int version of Random.Range
                            // excludes its upper bound.
                            gratsText.text= Config.TUTORIAL_GRATS[this.tutorialCurrPopup];
                        } else {
                            gratsText.text= Config.GAME_GRATS[UnityEngine.Random.Range(0, Config.GAME_GRATS.Length)];
                        }
                        gameScreen.GetComponent<Animator>().SetBool( "Grats", true );

                        // save solved
                        string currLevelUuid= data.currLevelUuids[data.currThemeUuid];
                        // Saved as SOLVED under the current level uuid, which lets
                        // getLastUnlockedLevelIndex unlock the next level.
                        data.levelInfos[ currLevelUuid ]= LevelInfo.SOLVED;
                        // The stack enumerates newest move first. Walking back from the final
                        // positions, each move's two tiles stood where the other stands after it;
                        // the moves are saved oldest first.
                        Dictionary<Tile, int> at= tiles.ToDictionary( tile => tile, tile => tile.row*grid + tile.col );
                        // Worked case on a 3-grid: a single move swapped first tile A at index 0
                        // with second tile B at index 2. Afterwards at[B] = 0 and at[A] = 2, so
                        // the saved entry is (0, 2), the original cells of first and second. "at"
                        // is then rolled back to before that move.
                        data.levelSolutions[currLevelUuid]= moves.ToList().Select(move => {
                            int srcIdx= at[move.second];
                            int dstIdx= at[move.first];
                            at[move.first]= srcIdx;
                            at[move.second]= dstIdx;
                            return new Util.Tuple<int,int>(srcIdx,dstIdx);
                        }).Reverse().ToList();
                        PlayerData.savePlayerData( this.data, dataPath );

                        
                        // Outside the tutorial, a level listed in GAME_RATEGAME_LEVELS asks for a
                        // rating first and, once rated, for a like. Only when neither prompt
                        // applies, and ads are on, is an interstitial shown, subject to the
                        // 60-second gap.
                        if( currState != State.TUTORIAL ) {
                            int levelIdx= Array.FindIndex( this.theme.levels, level => level.id == data.currLevelUuids[data.currThemeUuid] );
                            bool isRateLevel= Config.GAME_RATEGAME_LEVELS.Contains(levelIdx);
                            if( isRateLevel && !data.rated ) {
                                showRateGame();
                            } else if( isRateLevel && !data.liked ) {
                                // Ask for like
                                Reign.MessageBoxManager.Show(   "Like on Facebook",
                                                                "Your friends may also enjoy Garden Puzzle. Please like us on Facebook now!",
                                                                Reign.MessageBoxTypes.OkCancel,
                                                                ( Reign.MessageBoxResult result ) => {
                                                                    if( result == Reign.MessageBoxResult.Ok ) {
                                                                        data.liked= true;
                                                                        PlayerData.savePlayerData( this.data, dataPath );
                                                                        Application.OpenURL("about:blank");
                                                                    }
                                                                } );
                            } else {
                                if( !data.noads ) {
                                    // For example, with the last interstitial at 100 seconds, a
                                    // solve at 150 is suppressed and a solve at 161 shows one.
                                    if( Time.time > interstitialLastTime + 60.0f ) {
                                        Util.log( string.Format( "interstitial show time={0} interstitialLastTime={1} ADS_INTERSTITIAL_SUPPRESSIONTIME={2}s", Time.time, interstitialLastTime, 60.0f ), UserConfig.LOG_ADS );
                                        interstitialLastTime= Time.time;
                                        UnitySingletonPersistent<AdController>.Instance.ShowInterstitial( 0.75f );
                                    } else {
                                        Util.log( string.Format( "interstitial suppressed time={0} interstitialLastTime={1} ADS_INTERSTITIAL_SUPPRESSIONTIME={2}s", Time.time, interstitialLastTime, 60.0f ), UserConfig.LOG_ADS );
                                    }
                                }
                            }
                        }
                    }
                }
            } else {
                // On a loss, the undo and reset buttons wiggle. During normal play, the wrong-move
                // and undo hints are shown, at most five times in total, because the saved counter
                // persists across sessions.
                undoButton.GetComponent<Animator>().SetTrigger( "Wiggle" );
                resetButton.GetComponent<Animator>().SetTrigger( "Wiggle" );

                if( currState == State.GAME && data.hintUndoShown < 5 ) {
                    if( isFirstWrong ) {
                        Tutorial.hintTo( this.hintbox, "wrong move", firstTile.button.GetComponent<RectTransform>(), -0.8f, -0.3f, 3.0f, 0f );
                    } else {
                        Tutorial.hintTo( this.hintbox, "wrong move", secondTile.button.GetComponent<RectTransform>(), -0.8f, -0.3f, 3.0f, 0f );
                    }

                    Tutorial.hintTo( this.undoHintbox, "undo", this.undoButton.GetComponentInChildren<Image>().GetComponent<RectTransform>(), -1.0f, -0.25f, 3.0f, 1.0f );
                    this.data.hintUndoShown++;
                    PlayerData.savePlayerData( this.data, dataPath );
                }
            }

            // Both icons are refreshed whatever the outcome. A tile with 0 steps shows entry
            // destRow*10 of its block.
            this.setIconSteps( firstTile.button, firstTile.destRow, firstTile.steps, grid );
            this.setIconSteps( secondTile.button, secondTile.destRow, secondTile.steps, grid );

            isSwapping= false;
        }
        #endregion // SWAP

        #region USER_INPUT
        /// <summary>
        /// On the first press, the highlighters, then the tile, then every show tile move to the
        /// end of the sibling list. The drawing order becomes highlighters below the tile below the
        /// show tiles. On the second press the tile moves to the front of the list and draws
        /// beneath the others. A release only sets "PointerUp".
        /// </summary>
        void animateTile( GameObject tile, int idx, bool down ) {
            Animator anim= tile.GetComponent<Animator>();

            if( down ) {
                anim.SetTrigger( idx == 1 ? "PointerDownFirst" : "PointerDownSecond" );
                if( idx == 1 ) {
                    anim.ResetTrigger( "PointerUp");
                    this.highlighterLeft.transform.SetAsLastSibling();
                    this.highlighterRight.transform.SetAsLastSibling();
                    tile.transform.SetAsLastSibling();
                    foreach( var showTile in showTiles ) {
                        showTile.transform.SetAsLastSibling();
                    }
                } else {
                    tile.transform.SetAsFirstSibling();
                }

            } else {
                anim.SetTrigger( "PointerUp" );
            }
        }

        /// <summary>
        /// Below UI button pressed
        /// </summary>
        /// <param name="eventData"></param>
        /// <param name="clickedTile"></param>
        void OnPointerDownTile( BaseEventData eventData, Tile clickedTile ) {
            // While the tutorial waits for the show-palette button, target (-1,2), tile presses
            // are ignored.
            if( currState == State.TUTORIAL && tutorialTileToClick.first == -1 && tutorialTileToClick.second == 2 ) {
                return;
            }

            if( !this.isSwapping && !this.hasLost )  {
                // A press on the tile already selected first cancels that selection. The press
                // animation still plays. Tiles with 0 steps are never selected.
                if( clickedFirst == null || clickedFirst == clickedTile ) {
                    Util.log( String.Format( "onPointerDown first row={0} col={1}", clickedTile.row, clickedTile.col ), UserConfig.LOG_TILES );
                    if( clickedTile.steps >=1 ) {
                        clickedIdx= 1;
                        this.isPointerDown= true;
                        animateTile( clickedTile.button, clickedIdx, true );
                        if( clickedFirst != clickedTile ) {
                            // Highlighter slot 6-destRow is the one anchored at that row. For
                            // example, on a 4-grid, destRow 1 uses slot 5.
                            clickedFirst= clickedTile;
                            // Highlighter slot 6-destRow is the one enterLevel placed at the
                            // first tile's destination row.
                            highlighterLeft.GetComponentsInChildren<Animator>(true)[6-clickedFirst.destRow].SetTrigger( "Highlight" );
                            highlighterRight.GetComponentsInChildren<Animator>(true)[6-clickedFirst.destRow].SetTrigger( "Highlight" );

                            highlighterLeft.GetComponentsInChildren<Animator>(true)[6-clickedFirst.destRow].ResetTrigger( "Cancel" );
                            highlighterRight.GetComponentsInChildren<Animator>(true)[6-clickedFirst.destRow].ResetTrigger( "Cancel" );
                        } else { // cancelled first selection
                            // The press state stays set, so the release that follows still runs
                            // the release animation.
                            clickedFirst= null;
                        }
                    }
                } else if( clickedSecond == null || clickedSecond == clickedTile ) {
                    Util.log( String.Format( "onPointerDown second row={0} col={1}", clickedTile.row, clickedTile.col ), UserConfig.LOG_TILES );
                    if( clickedTile.steps >=1 ) {
                        // A second tile counts only if it shares a row or a column with the first.
                        // Otherwise clickedIdx keeps its value and nothing is selected.
                        if( clickedFirst.row == clickedTile.row || clickedFirst.col == clickedTile.col ) {
                            clickedIdx= 2;
                            this.isPointerDown= true;
                            clickedSecond= clickedTile;
                            animateTile( clickedSecond.button, clickedIdx, true );
                        }
                    }
                } else {
                    // Reached when both selections are set and some other tile is pressed.
                    // clickedIdx 0 makes the following release do nothing.
                    Debug.LogWarning( "Pat: Undefined state in OnPointerUp event! Both first and second tile are already set so what did actually get clicked?" );
                    clickedIdx= 0;
                }

                if( currState == State.TUTORIAL ) {
                    // Enlarges the show tile at the pressed tile's current cell. swapTiles resets
                    // the scale after the next swap.
                    showTiles[ clickedTile.row*grid + clickedTile.col ].transform.localScale= new Vector3( 1.2f, 1.2f, 0.0f );
                }
            }
        }

        /// <summary>
        /// Acts only on a registered press. A release with clickedIdx 1 ends the press animation. A
        /// release with clickedIdx 2 performs the swap. In the tutorial, releasing the target tile
        /// advances the step, and the next step's result decides whether undo or show gets
        /// unlocked.
        /// </summary>
        void OnPointerUpTile( BaseEventData eventData, Tile clickedTile ) {
            if( isSwapping || hasLost || clickedTile == null ) { return; }

            Util.log( String.Format( "onPointerUp row={0} col={1}", clickedTile.row, clickedTile.col ), UserConfig.LOG_TILES );

            if( clickedTile != null && clickedIdx != 0 ) {
                this.isPointerDown= false;
                this.animateTile( clickedTile.button, clickedIdx, false );
                DarkTonic.MasterAudio.MasterAudio.PlaySound( "tap" );

                // tutorial click forcing
                if( currState == State.TUTORIAL &&
                    tutorialTileToClick.first != -1 && tutorialTileToClick.second != -1 &&
                    clickedTile.row == tutorialTileToClick.first && clickedTile.col == tutorialTileToClick.second ) {
                    
                    // The step advances only when both target parts are set and match the released
                    // tile's current cell.
                    tutorialCurrStep++;
                    PlayerData.savePlayerData( this.data, dataPath );
                    Util.log( String.Format( "tutorialCurrStep={0} tutorialCurrPopup={1}", this.tutorialCurrStep, this.tutorialCurrPopup ), UserConfig.LOG_TUTORIAL );

                    // The next step returns the next target. The special targets checked below
                    // unlock the undo button or the show button.
                    tutorialTileToClick= Tutorial.TUTOR_STEPS[this.tutorialCurrStep]( this.hintbox, this.infobox, this.hand, showTiles,
                        this.undoHintbox, this.showHintbox, this.undoButton.gameObject, this.showButton );

                    // prepare undo button
                    if( tutorialTileToClick.first == -1 && tutorialTileToClick.second == 1 ) {
                        Util.log( "has to click undo", UserConfig.LOG_TUTORIAL );
                        undoButton.interactable= true;
                    } else

                    // prepare palette button
                    if( tutorialTileToClick.first == -1 && tutorialTileToClick.second == 2 ) {
                        Util.log( "has to click show palette", UserConfig.LOG_TUTORIAL );
                        showButton.GetComponent<EventTrigger>().enabled= true;
                    }
                }

                // swap tiles
                if( clickedIdx == 2  ) {
                    // Conditions are checked again at release. Steps drop before the coroutine
                    // starts, so swapTiles judges the final counts. The pushed pair lets "Undo"
                    // add the steps back.
                    if(clickedTile.steps >=1 &&
                        this.clickedFirst!=null && ( this.clickedFirst.row == clickedTile.row || this.clickedFirst.col == clickedTile.col ) ) {

                        // decrease steps for every touch
                        this.highlighterLeft.GetComponentsInChildren<Animator>(true)[6-clickedFirst.destRow].SetTrigger( "Cancel" );
                        // Cancels the first tile's row highlight, which was started on its press.
                        this.highlighterRight.GetComponentsInChildren<Animator>(true)[6-clickedFirst.destRow].SetTrigger( "Cancel" );
                        clickedFirst.steps--;
                        clickedSecond.steps--;

                        // store for undo
                        moves.Push( new Util.Tuple<Tile, Tile>( clickedFirst, clickedSecond ) );

                        // The handle is kept so leaveLevel can stop the coroutine. The selections
                        // are cleared at once because the coroutine holds its own references to
                        // both tiles.
                        swapRoutine= StartCoroutine( swapTiles( clickedFirst, clickedSecond, 0.2f ) );
                        clickedFirst= null;
                        clickedSecond= null;
                    }
                }

                // Every handled release ends the press, including releases where no swap happened.
                clickedIdx= 0;
            }
        }




        /// <summary>
        /// Holding the show button shows every show tile and both palettes and brings the show
        /// tiles to the front. isPointerDown lets OnApplicationPause release it after a pause.
        /// </summary>
        void OnPointerDownButton( BaseEventData eventData, string action ) {
            switch( action ) {
                case "ShowPalette": {
                    isPointerDown= true;
                    foreach( GameObject showTile in showTiles ) {
                        showTile.GetComponent<Animator>().SetBool( "Show", true );
                        showTile.transform.SetAsLastSibling();
                    }
                    topPalette.GetComponent<Animator>().SetBool( "Show", true );
                    bottomPalette.GetComponent<Animator>().SetBool( "Show", true );

                    showHintbox.SetActive( false );
                }
                    break;
            }
        }

        /// <summary>
        /// Releasing hides the palette again. In the tutorial, with target (-1,2), the target is
        /// cleared, the step and popup advance, and the next popup shows if one exists.
        /// </summary>
        void OnPointerUpButton( BaseEventData eventData, string action ) {
            switch( action ) {
                case "ShowPalette":
                    isPointerDown= false;
                    Debug.Log( "SHOW PALETTE" );
                    foreach( GameObject showTile in showTiles ) {
                        showTile.GetComponent<Animator>().SetBool( "Show", false );
                    }
                    topPalette.GetComponent<Animator>().SetBool( "Show", false );
                    bottomPalette.GetComponent<Animator>().SetBool( "Show", false );

                    // tutorial additions
                    Util.log( "tutorial show palette clicked 0", UserConfig.LOG_TUTORIAL );
                    if( currState == State.TUTORIAL && tutorialTileToClick.first == -1 && tutorialTileToClick.second == 2 ) {
                        this.tutorialTileToClick.first= -1;
                        this.tutorialTileToClick.second= -1;
                        Util.log( "tutorial show palette clicked 1", UserConfig.LOG_TUTORIAL );

                        // The step is compared with TUTOR_STEPS.Length and the popup with
                        // TUTORIAL_POPUPS.Length, so each counter stays within its own array.
                        if( this.tutorialCurrStep < Tutorial.TUTOR_STEPS.Length ) {
                            Util.log( "tutorial show palette clicked 2", UserConfig.LOG_TUTORIAL );
                            this.tutorialCurrStep++;
                            this.tutorialCurrPopup++;
                            Util.log( String.Format( "tutorialCurrStep={0} tutorialCurrPopup={1}", this.tutorialCurrStep, this.tutorialCurrPopup ), UserConfig.LOG_TUTORIAL );

                            if( this.tutorialCurrPopup < Tutorial.TUTORIAL_POPUPS.Length ) {
                                Tutorial.TUTORIAL_POPUPS[this.tutorialCurrPopup]( this.popup,
                                    this.tutorialPopupScreen.GetComponent<Animator>(),
                                    illustrationTextures[this.tutorialCurrPopup] );
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Used by "Menu" so the level menu is rebuilt 0.4 seconds after the menu animation has
        /// started.
        /// </summary>
        System.Collections.IEnumerator cr_updateLevelMenu( float delay ) {
            yield return new WaitForSeconds( delay );
            updateLevelMenu();
        }

        /// <summary>
        /// Every UI button calls this with an action string, and the switch below covers each one.
        /// The actions change currState, show or hide screens, move between levels, start purchases
        /// and save progress. An unknown string only logs a warning.
        /// </summary>
        public void OnClickedButton( string action ) {
            Util.log( "OnClickedButton action=" + action, UserConfig.LOG_UI );
            switch( action ) {
                // game scene
                case "Menu":
                {
                    // "Menu" returns to the main menu and hides every hint and the banner. During
                    // normal play the board is left built, so enterGame can resume it later.
                    menuScreen.SetActive( true );
                    tutorialPopupScreen.SetActive( false  );
                    overlayMenu.SetActive( false );
                    gameScreen.GetComponent<Animator>().SetBool( "Grats", false );

                    hintbox.SetActive( false );
                    this.undoHintbox.SetActive( false );
                    this.menuHintbox.SetActive( false );
                    this.restartHintbox.SetActive( false );
                    this.showHintbox.SetActive( false );
                    this.skipHintbox.SetActive( false );

                    // hide banner completely
                    UnitySingletonPersistent<AdController>.Instance.HideBanner();

                    menuScreen.GetComponent<Animator>().ResetTrigger( "LevelMenu" );
                    menuScreen.GetComponent<Animator>().ResetTrigger( "InGame" );
                    menuScreen.GetComponent<Animator>().SetTrigger( "MainMenu" );

                    if( currState == State.TUTORIAL ) {
                        Util.log( "tutorial stop", UserConfig.LOG_TUTORIAL );

                        // Leaving the tutorial tears down its board, switches to the first theme
                        // and marks the tutorial as finished. The finished value is
                        // TUTOR_STEPS.Length, which passes the check in "MenuPlay".
                        Tutorial.stop();
                        leaveLevel();
                        gameScreen.SetActive( false );

                        // set first theme (its definition in data file should be above tutorial theme)
                        theme= themes[0];
                        data.currThemeUuid= theme.id;
                        // A reset in the settings may have dropped the first theme's saved level.
                        if( !data.currLevelUuids.ContainsKey( data.currThemeUuid ) ) {
                            data.currLevelUuids[ data.currThemeUuid ]= theme.levels[0].id;
                        }

                        // tutorial is finished
                        data.tutorialCurrStep= Tutorial.TUTOR_STEPS.Length;
                        PlayerData.savePlayerData( this.data, dataPath );
                    }
                    currState= State.MENU;

                    // Refreshes the level menu after a 0.4-second delay, through
                    // cr_updateLevelMenu.
                    StartCoroutine( cr_updateLevelMenu( 0.4f ) );
                }
                    break;

                case "Undo":
                {
                    // tutorial
                    if( currState == State.TUTORIAL && tutorialTileToClick.first == -1 && tutorialTileToClick.second == 1 && tutorialCurrStep < Tutorial.TUTOR_STEPS.Length ) {
                        // A tutorial step that waits for undo advances here. When the next step
                        // asks for the palette, the show button is enabled.
                        Util.log( "tutorial undo clicked", UserConfig.LOG_TUTORIAL );
                        tutorialCurrStep++;
                        Util.log( String.Format( "tutorialCurrStep={0} tutorialCurrPopup={1}", this.tutorialCurrStep, this.tutorialCurrPopup ), UserConfig.LOG_TUTORIAL );

                        tutorialTileToClick= Tutorial.TUTOR_STEPS[this.tutorialCurrStep]( this.hintbox, this.infobox, this.hand, showTiles,
                            this.undoHintbox, this.showHintbox, this.undoButton.gameObject, this.showButton );

                        // prepare palette button
                        if( tutorialTileToClick.first == -1 && tutorialTileToClick.second == 2 ) {
                            Util.log( "has to click show palette", UserConfig.LOG_TUTORIAL );
                            showButton.GetComponent<EventTrigger>().enabled= true;
                        }
                    }

                    // Undo is free in the tutorial and otherwise costs one saved undo. With none
                    // left, the shop opens as an overlay on the game. With undos left but an empty
                    // stack, only the hints are hidden.
                    if( data.undos > 0 || currState == State.TUTORIAL ) {
                        if( moves.Count > 0 ) {
                            hasLost= false;

                            if( currState != State.TUTORIAL ) {
                                data.undos--;
                            }
                            PlayerData.savePlayerData( this.data, this.dataPath );

                            // Pops the newest pair and gives both tiles their step back. It
                            // reactivates the panels that a "Correct" result had hidden. Replaying
                            // swapTiles exchanges the tiles' row and col again. For example, A at
                            // (0,2) and B at (0,0) go back to A at (0,0) and B at (0,2).
                            Util.Tuple<Tile, Tile> move= moves.Pop();

                            move.first.steps++;
                            move.second.steps++;
                            // set zero steps icons back to numbers, because animation will set alpha back to one
                            move.first.button.transform.FindChild("Panel").gameObject.SetActive( true );
                            move.second.button.transform.FindChild("Panel").gameObject.SetActive( true );
                            move.first.button.transform.FindChild("PanelWrong").gameObject.SetActive( true );
                            move.second.button.transform.FindChild("PanelWrong").gameObject.SetActive( true );

                            Animator anFirst= move.first.button.GetComponent<Animator>();
                            Animator anSecond= move.second.button.GetComponent<Animator>();
                            anFirst.SetTrigger( "Undo" );
                            anSecond.SetTrigger( "Undo" );

                            // A pending first selection is cancelled. Its tile is moved to the
                            // front again, and the show tiles are moved above it.
                            if( clickedFirst != null ) {
                                Animator anClick= clickedFirst.button.GetComponent<Animator>();
                                anClick.SetTrigger( "PointerDownFirst" );

                                // cancel all move attempts
                                clickedIdx= 0;
                                clickedFirst= null;

                                move.first.button.transform.SetAsLastSibling();
                                foreach( var showTile in showTiles ) {
                                    showTile.transform.SetAsLastSibling();
                                }
                            }

                            swapRoutine= StartCoroutine( swapTiles( move.first, move.second, 0.2f ) );
                        }
                    } else {
                        // purchase undos
                        currState= State.GAMEOVERLAY;
                        // The shop state is GAMEOVERLAY, so "MenuClose" returns to GAME.
                        showScreen( iapScreen );
                    }
                    hintbox.SetActive( false );
                    this.undoHintbox.SetActive( false );
                }
                    break;

                case "Reset":
                {
                    // Rebuilds the current level from its saved uuid. enterLevel clears the move
                    // stack, and no undos are charged.
                    hasLost= false;
                    // hide
                    hintbox.SetActive( false );
                    this.undoHintbox.SetActive( false );

                    leaveLevel();
                    Level level= Util.getLevelData( theme.levels, data.currLevelUuids[data.currThemeUuid] );
                    enterLevel( level );
                }
                    break;

                case "LevelPrev":
                {
                    // Used by the debug prev and next buttons. The uuid is saved before the board
                    // is rebuilt. At either end of the theme, getLevelPrev or getLevelNext returns
                    // null and nothing changes.
                    string prevUuid= Util.getLevelPrev( theme.levels, data.currLevelUuids[data.currThemeUuid] );
                    if( prevUuid != null ) {
                        data.currLevelUuids[data.currThemeUuid]= prevUuid;
                        PlayerData.savePlayerData( this.data, dataPath );
                        leaveLevel();
                        Level level= Util.getLevelData( theme.levels, prevUuid );
                        enterLevel( level );
                    }
                }
                    break;

                case "LevelNext":
                {
                    string nextUuid= Util.getLevelNext( theme.levels, data.currLevelUuids[data.currThemeUuid] );
                    if( nextUuid != null ) {
                        data.currLevelUuids[data.currThemeUuid]= nextUuid;
                        PlayerData.savePlayerData( this.data, dataPath );
                        leaveLevel();
                        Level level= Util.getLevelData( theme.levels, nextUuid );
                        enterLevel( level );
                    }
                }
                    break;

                case "Skip":
                {
                    LevelInfo info;
                    // A level with no saved entry gets default(LevelInfo) from TryGetValue. Only
                    // SKIPPED or SOLVED levels advance for free; any other level starts the
                    // "skiplevel" purchase, whose handler marks the level and moves on.
                    data.levelInfos.TryGetValue( data.currLevelUuids[data.currThemeUuid], out info );

                    if( info == LevelInfo.SKIPPED || info == LevelInfo.SOLVED ) {
                        string nextUuid= Util.getLevelNext( theme.levels, data.currLevelUuids[data.currThemeUuid] );

                        if( nextUuid != null ) {
                            data.currLevelUuids[data.currThemeUuid]= nextUuid;
                            PlayerData.savePlayerData( this.data, dataPath );
                            leaveLevel();
                            Level level= Util.getLevelData( theme.levels, nextUuid );
                            enterLevel( level );
                        }
                    } else {
                        UnitySingletonPersistent<IAPController>.Instance.PurchaseItem( "skiplevel" );
                    }
                }
                    break;

                case "LevelDone":
                {
                    // "LevelDone" continues from the congratulation box to the next level. On the
                    // theme's last level it only logs, and the board stays.
                    string nextUuid= Util.getLevelNext( theme.levels, data.currLevelUuids[data.currThemeUuid] );

                    if( nextUuid != null ) {
                        data.currLevelUuids[data.currThemeUuid]= nextUuid;
                        PlayerData.savePlayerData( this.data, dataPath );
                        leaveLevel();
                        Level level= Util.getLevelData( theme.levels, nextUuid );
                        enterLevel( level );
                    } else {
                        Util.log( "Theme completed", UserConfig.LOG_GAME );                        
                    }

                    // tutorial
                    if( currState == State.TUTORIAL && tutorialTileToClick.first == -1 && tutorialTileToClick.second == 0 ) {
                        this.tutorialCurrStep++;
                        this.tutorialCurrPopup++;
                        Util.log( String.Format( "tutorialCurrStep={0} tutorialCurrPopup={1}", this.tutorialCurrStep, this.tutorialCurrPopup ), UserConfig.LOG_TUTORIAL );

                        if( this.tutorialCurrPopup < Tutorial.TUTORIAL_POPUPS.Length ) {
                            Tutorial.TUTORIAL_POPUPS[this.tutorialCurrPopup]( this.popup, this.tutorialPopupScreen.GetComponent<Animator>(),
                                illustrationTextures[this.tutorialCurrPopup] );
                        } else {
                            Util.log( "tutorial end", UserConfig.LOG_TUTORIAL );
                            // save data for next app starting
                            this.data.tutorialCurrStep= this.tutorialCurrStep;
                            this.data.tutorialCurrPopup= this.tutorialCurrPopup;

                            // set last theme to first level again
                            theme= themes[0];
                            data.currThemeUuid= theme.id;
                            if( !data.currLevelUuids.ContainsKey( data.currThemeUuid ) ) {
                                data.currLevelUuids[ data.currThemeUuid ]= theme.levels[0].id;
                            }

                            PlayerData.savePlayerData( this.data, dataPath );
                            this.themeText.text= this.theme.name;
                            leaveLevel();
                            gameScreen.SetActive( false );

                            // currState is still TUTORIAL here, so "Menu" also runs its tutorial
                            // branch. That branch overwrites data.tutorialCurrStep with
                            // TUTOR_STEPS.Length and saves again.
                            OnClickedButton( "Menu" );
                        }
                    }

                    // Clears the congratulation flag after every "LevelDone", whichever branch
                    // ran.
                    gameScreen.GetComponent<Animator>().SetBool( "Grats", false );
                }
                    break;

                // main menu scene
                case "MenuInfo":
                    // Each overlay screen goes through showScreen. currState is set to MENUOVERLAY
                    // first, so "MenuClose" and escape return to the main menu.
                    currState= State.MENUOVERLAY;
                    showScreen( infoScreen );
                    infoScreen.GetComponent<Animator>().SetTrigger( "content1" );
                    break;
                case "MenuInfoNext":
                    infoScreen.GetComponent<Animator>().SetTrigger( "content2" );
                    break;
                case "MenuInfoPrev":
                    infoScreen.GetComponent<Animator>().SetTrigger( "content1" );
                    break;
                case "MenuPlay":
                    // Until the tutorial is finished, "Play" runs the tutorial. Afterwards it
                    // opens the level menu on the page of the first level not yet unlocked. For
                    // example, a last unlocked index of 10 gives (10+1)/9 = 1.22, so page 1.
                    if( this.data.tutorialCurrStep < Tutorial.TUTOR_STEPS.Length-1 ) {
                        this.tutorialCurrStep= -1;
                        this.tutorialCurrPopup= 0;
                        enterTutorial();
                    } else {
                        currState= State.MENULEVEL;
                        menuScreen.GetComponent<Animator>().ResetTrigger( "InGame" );
                        menuScreen.GetComponent<Animator>().ResetTrigger( "MainMenu" );
                        menuScreen.GetComponent<Animator>().SetTrigger( "LevelMenu" );

                        int idx= (int)Math.Floor( (this.getLastUnlockedLevelIndex()+1) / 9.0f );
                        levelSelectScroller.GetComponent<ScrollSnap>().scrollTo( idx );
                    }


                    break;
                case "MenuHelp":
                    // Restarts the tutorial from the beginning. Any current board is dropped
                    // first.
                    leaveLevel();
                    this.tutorialCurrStep= -1;
                    this.tutorialCurrPopup= 0;
                    enterTutorial();
                    break;
                case "MenuSettings":
                    currState= State.MENUOVERLAY;
                    showScreen( settingsScreen );
                    break;
                case "MenuShop":
                    currState= State.MENUOVERLAY;
                    showScreen( iapScreen );
                    break;
                case "MenuLeaderboard":
                    // Has no effect.
                    break;
                case "MenuShare":
                    currState= State.MENUOVERLAY;
                    showScreen( shareScreen );
                    break;
                case "MenuClose":
                {
                    Debug.Log( "MenuClose" );
                    // Tweens the overlay back to its parked position over 0.5 seconds. Only the
                    // two overlay states map back to a base state.
                    GoTweenConfig hideConf= new GoTweenConfig()
                        .vector2Prop( "anchoredPosition", new Vector2( -Screen.width, 0f ) )
                        .setEaseType( GoEaseType.BackIn );
                    Go.to( overlayMenu.GetComponent<RectTransform>(), 0.5f, hideConf  );

                    switch( currState ) {
                        case State.MENUOVERLAY:     currState= State.MENU; break;
                        case State.GAMEOVERLAY:     currState= State.GAME; break;
                        default:
                            Debug.LogWarning( "Pat: unknown state in \"MenuClose\" action currState=" + currState );
                            break;
                    }
                }
                    break;
                case "LevelSelectButton": {
                    Util.log( "LevelSelectButton", UserConfig.LOG_UI );
                    // All level buttons share this action. A UI raycast at the pointer position
                    // finds the clicked button by its clone name.
                    List<RaycastResult> uiElements= getUiUnder( this.getInputPos().pos.x, this.getInputPos().pos.y );
                    for( int i= 0; i < uiElements.Count; i++ ) {
                        RaycastResult uiElem= uiElements[i];
                        if( uiElem.gameObject.name == "LevelSelectButton(Clone)" ) {
                            // Levels only get entered when not ( dragging and click is not valid ) in other words: if not dragging or click is valid)
                            if( !levelSelectScroller.GetComponent<ScrollSnap>().isDragging ||
                                ( levelSelectScroller.GetComponent<ScrollSnap>().isDragging && levelSelectScroller.GetComponent<ScrollSnap>().isClickValid ) ) {
                                
                                int levelIdx= uiElem.gameObject.GetComponent<LevelSelectButton>().index;
                                // Level 0 and every level up to one past the last unlocked index
                                // can be played. For example, if the last unlocked index is 4,
                                // levels 0 to 5 can be played.
                                if( levelIdx == 0 || levelIdx <= getLastUnlockedLevelIndex()+1 ) {
                                    string uuid= theme.levels[ uiElem.gameObject.GetComponent<LevelSelectButton>().index ].id;
                                    // Picking a different level drops the current board so
                                    // enterGame builds the new one. Picking the current level
                                    // resumes it as it was.
                                    if( uuid != data.currLevelUuids[theme.id] ) {
                                        leaveLevel();
                                        data.currLevelUuids[ theme.id ]= uuid;
                                    }
                                    enterGame();
                                }
                            }
                        }
                    }
                }
                    break;

                case "LevelSelectBack":
                    // Returns to the main menu from the level menu, using the same trigger resets
                    // as "Menu".
                    currState= State.MENU;
                    menuScreen.GetComponent<Animator>().ResetTrigger( "LevelMenu" );
                    menuScreen.GetComponent<Animator>().ResetTrigger( "InGame" );
                    menuScreen.GetComponent<Animator>().SetTrigger( "MainMenu" );
                    break;

                // Themes 0 to 2 are always open. Theme 3 opens only after the level-pack purchase;
                // without it, the purchase starts.
                case "LevelSelectTheme00": setTheme( 0 ); break;
                case "LevelSelectTheme01": setTheme( 1 ); break;
                case "LevelSelectTheme02": setTheme( 2 ); break;
                case "LevelSelectTheme03":
                    if( data.levelpack1 ) {
                        Debug.Log("set theme 03 ");
                        setTheme( 3 );
                    } else {
                        UnitySingletonPersistent<IAPController>.Instance.PurchaseItem( "levelpack1" );
                    }
                    break;

                case "MenuSound": {
                    int soundIdx= 0;
                    // Cycles the volume through 0, 0.5 and 1.0, then back to 0. A value between
                    // those steps, such as 0.3, falls into the second branch and becomes 1.0.
                    if( data.soundVolume <= 0.0f) { data.soundVolume= 0.5f; soundIdx= 1; } else
                    if( data.soundVolume <= 0.5f ) { data.soundVolume= 1.0f; soundIdx= 2; } else { data.soundVolume= 0.0f; soundIdx= 0; }
                    DarkTonic.MasterAudio.MasterAudio.MasterVolumeLevel= data.soundVolume;
                    PlayerData.savePlayerData( this.data, this.dataPath );

                    this.settingsSoundButton.sprite= this.soundSprites[ soundIdx ];
                }
                    break;

                case "MenuMusic": {
                    int soundIdx= 0;
                    // Same three-step cycle as sound, applied to the playlist volume.
                    if( data.musicVolume <= 0.0f) { data.musicVolume= 0.5f; soundIdx= 1; } else
                    if( data.musicVolume <= 0.5f ) { data.musicVolume= 1.0f; soundIdx= 2; } else { data.musicVolume= 0.0f; soundIdx= 0; }
                    DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume= data.musicVolume;
                    PlayerData.savePlayerData( this.data, this.dataPath );

                    this.settingsMusicButton.sprite= this.soundSprites[ soundIdx ];
                }
                    break;

                case "MenuRategame": showRateGame(); break;
                case "MenuResetgame":
                        // Keeps at least 20 undos: 5 becomes 20, and 50 stays 50. It then clears
                        // all level progress and solutions. setTheme adds back the current theme's
                        // first level and rebuilds the menu.
                        data.undos= data.undos > 20 ? data.undos : 20;
                        data.currThemeUuid= theme.id;
                        data.currLevelUuids.Clear();
                        data.levelSolutions.Clear();
                        data.levelInfos.Clear();
                        setTheme( Array.IndexOf( themes, theme ) );
                        PlayerData.savePlayerData( this.data, dataPath );
                    break;

                case "MenuTwitter":
                    // These share actions have no effect.
                    break;
                case "MenuFacebook":
                    break;

                case "MenuEmail": break;
                case "MenuSMS": break;
                case "MenuRate": break;


                // in game store
                case "IapNoads":
                    // Each shop button starts a purchase by short id. Any grant happens in
                    // IAP_OnPurchaseItemSuccess.
                    UnitySingletonPersistent<IAPController>.Instance.PurchaseItem( "removeads" );
                    break;

                case "IapUndos1":
                    UnitySingletonPersistent<IAPController>.Instance.PurchaseItem( "undos1" );
                    break;

                case "IapUndos2":
                    UnitySingletonPersistent<IAPController>.Instance.PurchaseItem( "undos2" );
                    break;

                case "IapUndos3":
                    UnitySingletonPersistent<IAPController>.Instance.PurchaseItem( "undos3" );
                    break;

                case "IapLevelpack":
                    UnitySingletonPersistent<IAPController>.Instance.PurchaseItem( "levelpack1" );
                    break;

                // tutorial
                case "TutorialOk":
                {
                    // Closing a popup starts the tutorial play for the current step. At step -1,
                    // tutorForeplay receives both tile handlers and the tiles; later steps run the
                    // current entry of TUTOR_STEPS.
                    this.tutorialPopupScreen.GetComponent<Animator>().SetBool( "Show", false );
                    if( tutorialCurrStep == -1 ) {
                        tutorialTileToClick= Tutorial.tutorForeplay( tiles, showTiles, OnPointerDownTile, OnPointerUpTile, this.hand );
                    } else if( this.tutorialCurrStep < Tutorial.TUTOR_STEPS.Length ) {
                        tutorialTileToClick= Tutorial.TUTOR_STEPS[this.tutorialCurrStep]( this.hintbox, this.infobox, this.hand, showTiles,
                            this.undoHintbox, this.showHintbox, this.undoButton.gameObject, this.showButton );
                    }
                }
                    break;

                default:
                    Debug.LogWarning( "Pat: unknown action in OnClickedButton action=" + action );
                    break;
            }
        }

        /// <summary>
        /// Gets all UI elements at given position x,y
        /// </summary>
        /// <param name="x">x in screenpixel</param>
        /// <param name="y">y in screenpixel</param>
        public List<RaycastResult> getUiUnder( float x, float y ) {
            //Get the EventSystem
            EventSystem system= EventSystem.current;

            //Create a list to receive all results
            List<RaycastResult> results= new List<RaycastResult>();

            //Create an event for the current mouse position
            PointerEventData pointerData = new PointerEventData(system);
            // A fresh PointerEventData carries only the screen position, which is all RaycastAll
            // needs here.
            pointerData.position= new Vector2( x, y );

            //Raycast with this event
            system.RaycastAll(pointerData, results);
            // EventSystem.RaycastAll fills the list sorted by depth. The "LevelSelectButton"
            // action scans every entry in it anyway.
            return results;
        }

        /// <summary>
        /// Only the first active touch is read, and its position comes from Input.mousePosition.
        /// With no touch (a mouse click) it is the mouse position with state 0.
        /// </summary>
        InputResult2D getInputPos() {
            // The state codes mean: 1 began, 2 moved or stationary, 3 ended, 4 cancelled.
            InputResult2D result= new InputResult2D( Input.mousePosition, 0 );
            if( Input.touchCount > 0 ) {
                foreach( Touch touch in Input.touches ) {
                    Vector2 guiPos= Input.mousePosition;

                    int state= 0;
                    if( touch.phase == TouchPhase.Began )
                        state= 1;
                    if( touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary )
                        state= 2;
                    if( touch.phase == TouchPhase.Ended )
                        state= 3;
                    if( touch.phase == TouchPhase.Canceled )
                        state= 4;
                    result= new InputResult2D( guiPos, state );
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// The slider value is cut to an int and used as a theme index. The isPlaying check skips
        /// calls made while not in play mode.
        /// </summary>
        public void OnSliderChanged( Slider slider ) {
            Util.log( String.Format( "OnSliderChanged value={0} name={1}", slider.value, slider.name ), UserConfig.LOG_UI );
            if( Application.isPlaying ) {
                switch( slider.name ) {
                    case "ThemeSlider":
                        setTheme( (int)slider.value );
                        break;
                }
            }
        }

        /// <summary>
        /// Hides all four overlay screens, shows the requested one, then tweens the overlay from
        /// its parked position to zero over 0.5 seconds. Callers set currState before calling.
        /// </summary>
        void showScreen( GameObject screen ) {
            infoScreen.SetActive( false );
            settingsScreen.SetActive( false );
            iapScreen.SetActive( false );
            shareScreen.SetActive( false );

            screen.SetActive( true );

            overlayMenu.SetActive( true );
            GoTweenConfig showConf= new GoTweenConfig()
                .vector2Prop( "anchoredPosition", Vector2.zero, false )
                .setEaseType( GoEaseType.BackOut );
            Go.to( overlayMenu.GetComponent<RectTransform>(), 0.5f, showConf  );
        }

        public void setTheme( int idx ) {
            // update theme buttons sizes
            for( int i= 0; i < 10; i++ ) {
                // Looks for buttons "Theme00" to "Theme09" and skips paths that do not exist. The
                // selected theme's icon tweens to double size and the others to normal size.
                Transform img= levelMenu.transform.Find("ThemeButtons/Theme0"+i+"Button/IconHolder/Image");
                if(img) {
                    float scale= i == idx ? 2.0f : 1.0f;
                    Go.to( img, 0.3f, new GoTweenConfig().scale(scale).setEaseType(GoEaseType.SineInOut) );
                }
            }

            theme= themes[ idx ];
            data.currThemeUuid= theme.id;
            // Makes sure the theme has a saved level. Every later access to
            // data.currLevelUuids[theme.id] relies on this key.
            if( !data.currLevelUuids.ContainsKey( data.currThemeUuid ) ) {
                data.currLevelUuids[ data.currThemeUuid ]= theme.levels[0].id;
            }
            PlayerData.savePlayerData( this.data, dataPath );

            // Any current board is destroyed, so the next enterGame builds the new theme's level.
            leaveLevel();
            updateLevelMenu();

            // fill the playlist with the theme's songs and start with a random one
            DarkTonic.MasterAudio.MasterAudio.Playlist playlist= DarkTonic.MasterAudio.MasterAudio.GrabPlaylist( "playlist", true );
            // Empties the playlist and refills it with the theme's songs from Resources/Music.
            playlist.MusicSettings.Clear();
            foreach( string song in theme.songs ) {
                AudioClip clip= Resources.Load( "Music/" + song ) as AudioClip;
                DarkTonic.MasterAudio.MasterAudio.AddSongToPlaylist( "playlist", clip, false, 1.0f, 1.0f );
            }
            DarkTonic.MasterAudio.PlaylistController playlistController= DarkTonic.MasterAudio.MasterAudio.OnlyPlaylistController;
            DarkTonic.MasterAudio.MasterAudio.StartPlaylist( "playlist" );
            DarkTonic.MasterAudio.MasterAudio.PausePlaylist();
            // Random.Range with ints excludes the upper bound. With 3 songs, 0 to 2 songs are
            // skipped before PlayNextSong, so the first song is random.
            int skipSongs= UnityEngine.Random.Range( 0, theme.songs.Length );
            for( int s= 0; s < skipSongs; s++ ) {
                playlistController.AdvanceSongCounter();
            }
            playlistController.PlayNextSong();
        }

        /// <summary>
        /// Returns the highest level index marked SOLVED or SKIPPED, or -1 if there is none. Gaps
        /// are ignored: if levels 0 and 3 are solved, the result is 3, and every level up to index
        /// 4 is unlocked.
        /// </summary>
        public int getLastUnlockedLevelIndex() {
            int idx= -1;
            for( int i= 0; i < theme.levels.Length; i++ ) {
                LevelInfo info= LevelInfo.UNSOLVED;
                // On a miss, TryGetValue writes default(LevelInfo) into info, which replaces the
                // UNSOLVED set above.
                data.levelInfos.TryGetValue( theme.levels[i].id, out info );
                switch( info ) {
                    case LevelInfo.SOLVED:
                    case LevelInfo.SKIPPED:
                        idx= i;
                        break;
                }
            }
            return idx;
        }

        /// <summary>
        /// Sets the theme title and the page count. Locked levels are shown with a lighter colour.
        /// </summary>
        public void updateLevelMenu() {
            this.themeText.text= this.theme.name;

            Transform[] trans= levelSelectGrids.GetComponentsInChildren<Transform>(true);
            int dim= 3;
            float size= 1f/dim;
            int levelsPerSceen= dim*dim;
            // For example, 20 levels on 3x3 pages gives ceil(20/9) = 3 pages.
            int screens= Mathf.CeilToInt( (float)this.theme.levels.Length / levelsPerSceen );
            levelSelectScroller.GetComponent<ScrollSnap>().screens= screens;
            int lastUnlockedLevel= this.getLastUnlockedLevelIndex();
            // On the first call only, it builds 3x3 pages of level buttons. The container is
            // scaled to the page count and each page to its inverse, so each page is one screen
            // wide.
            if( !this.created ) {
                created= true;
                levelSelectGrids.GetComponent<RectTransform>().localScale= new Vector3( screens, 1.0f, 1.0f );

                for( int s= 0; s < screens; s++ ) {
                    GameObject newLevelSelectGrid= Instantiate( levelSelectGridPrefab ) as GameObject;
                    newLevelSelectGrid.transform.SetParent( levelSelectGrids.transform );
                    newLevelSelectGrid.GetComponent<RectTransform>().localScale= new Vector3( 1.0f/screens, 1.0f, 1.0f );

                    for( int b= 0; b < levelsPerSceen; b++ ) {
                            int l= s*levelsPerSceen + b;
                            if( l < theme.levels.Length ) {
                                int r= b/dim;
                                int c= b%dim;
                                GameObject newLevelSelectButton= Instantiate( levelSelectButtonPrefab ) as GameObject;
                                // Row 0 is at the top. For example, b = 4 gives r = 1 and c = 1,
                                // with anchors from (1/3, 1/3) to (2/3, 2/3).
                                newLevelSelectButton.GetComponent<RectTransform>().anchorMin= new Vector2( c*size, (dim-1-r)*size );
                                newLevelSelectButton.GetComponent<RectTransform>().anchorMax= new Vector2( (c+1)*size, (dim-r)*size );
                                newLevelSelectButton.transform.SetParent( newLevelSelectGrid.transform.Find("LevelSelectButtons") );
                                newLevelSelectButton.GetComponent<LevelSelectButton>().index= l;
                                Text text= newLevelSelectButton.GetComponentInChildren<Text>();
                                Image img= newLevelSelectButton.GetComponent<Image>();
                                if( l == 0 || l <= lastUnlockedLevel+1 ) {
                                    text.color= Config.MENU_LEVELBUTTON_SOLVED_FONT_COLOR;
                                    // Each button takes the theme colour of its row on the page.
                                    // Locked buttons get half alpha here, and 0.6 on later
                                    // refreshes.
                                    img.color= theme.colors[ r ];
                                } else {
                                    text.color= Config.MENU_LEVELBUTTON_UNSOLVED_FONT_COLOR;
                                    img.color= Util.setAlpha( theme.colors[ r ], 0.5f );
                                }
                                text.text= (l + 1).ToString();
                            }
                    }
                }

                this.levelSelectGrids.GetComponent<HorizontalLayoutGroup>().SetLayoutHorizontal();
            } else {
                // Later calls only recolour and relabel the buttons that already exist. Unity's
                // FindObjectsOfType returns active objects only.
                LevelSelectButton[] buttons= FindObjectsOfType<LevelSelectButton>();
                for( int i= 0; i < buttons.Length; i++ ) {
                    // The colour row is the button's row on its page, as in the first build;
                    // FindObjectsOfType returns the buttons in no set order.
                    int r= ( buttons[i].index % (dim*dim) ) / dim;

                    int lvlIdx= buttons[i].index;
                    Text text= buttons[i].gameObject.GetComponentInChildren<Text>();
                    Image img= buttons[i].gameObject.GetComponent<Image>();
                    if( lvlIdx == 0 || lvlIdx <= lastUnlockedLevel+1 ) {
                        text.color= Config.MENU_LEVELBUTTON_SOLVED_FONT_COLOR;
                        img.color= theme.colors[ r ];
                    } else {
                        text.color= Config.MENU_LEVELBUTTON_UNSOLVED_FONT_COLOR;
                        img.color= Util.setAlpha( theme.colors[ r ], 0.6f );
                    }

                    text.text= (lvlIdx+1).ToString();
                }
            }

            // Shows the level-pack button once the pack is owned. This method never hides it.
            if( data.levelpack1 ) {
                levelpack1Button.SetActive( true );
            }

            // set screen slide to just unlocked level screen               
            int l1= (int)Math.Floor( (float)(this.getLastUnlockedLevelIndex()+1) / levelsPerSceen );
            // Scrolls to the page holding the first level not yet unlocked, using the same formula
            // as "MenuPlay".
            levelSelectScroller.GetComponent<ScrollSnap>().scrollTo( l1 );
        }
        #endregion // USER_INPUT

        #region SAVE_RESTORE
        /// <summary>
        /// When the app resumes with a press still held, the matching release is replayed.
        /// clickedIdx 1 releases the first tile, 2 releases the second tile, and anything else
        /// releases the palette button.
        /// </summary>
        void OnApplicationPause( bool pauseStatus ) {      
            Debug.LogError( String.Format( "OnApplicationPause pauseStatus={0} data={1} clickedRated={2}", pauseStatus, data != null ? "not-null" : "null", data != null ? data.clickedRate.ToString() : "?" ) );
            if( !pauseStatus && this.isPointerDown ) {
                switch( this.clickedIdx ) {
                    case 1:
                        Util.log( "OnApplicationPause call OnPointerUpTile( clickedFirst )", UserConfig.LOG_UI );
                        this.OnPointerUpTile( new BaseEventData(EventSystem.current), clickedFirst );
                        break;
                    case 2:
                        Util.log( "OnApplicationPause call OnPointerUpTile( clickedSecond )", UserConfig.LOG_UI );
                        this.OnPointerUpTile( new BaseEventData(EventSystem.current), clickedSecond );
                        break;
                    default:
                        Util.log( "OnApplicationPause call OnPointerUpButton( \"ShowPalette\" )", UserConfig.LOG_UI );
                        this.OnPointerUpButton( new BaseEventData(EventSystem.current), "ShowPalette" );
                        break;
                }
            }
        }
        #endregion // SAVE_RESTORE

        /// <summary>
        /// Orders textures by name length first and then by name, so a name ending in 2 sorts
        /// before one ending in 10.
        /// </summary>
        private class Comparer : IComparer<Texture> {
            int IComparer<Texture>.Compare( Texture a, Texture b ) {
                if( a.name.Length < b.name.Length ) {
                    return -1;
                }
                if( a.name.Length > b.name.Length ) {
                    return 1;
                }
                return string.Compare( a.name, b.name );
            }
        }
    }
}
