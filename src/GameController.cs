/*
 * Runs one timed level: it applies saved key bindings and volume, puts the player at a spawn
 * point, and shows the tutorial or objective screen until Jump starts the run. StartGame counts
 * the objects tagged Target and turns on player physics. Each frame of the run records an input
 * entry and refreshes the timer and target counter. OnTargetDestroy counts targets down, and
 * endGame runs when the count reaches zero. Outside training, endGame posts the time and the
 * recorded inputs as JSON and shows a medal message from the reply. The static instance field is
 * read by other scripts, such as PhysicsBehaviour, to check gameStarted.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.Networking;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first controller to wake; any later controller destroys its own
    /// GameObject.
    /// </summary>
    public static GameController instance;

    public float gameStartTime;
    public bool gameStarted;

    public Text timerText;
    public Text targetsText;

    public Image minimapImage;

    public Text levelNameText;
    public CameraBehaviour cameraController;

    /// <summary>
    /// Set by StartGame and lowered by OnTargetDestroy; the timer and input recording run only
    /// while it is above zero.
    /// </summary>
    int _targetsLeft;

    Player player;
    PlayerInput playerInput;

    /// <summary>
    /// Bit flags, so held buttons combine into one number: Jump plus Attack gives 1 | 4 = 5.
    /// </summary>
    public enum Inputs
    {
        None = 0,
        Jump = 1,
        Dash = 2,
        Attack = 4,
    };


    public AudioSource audioSource;
    public Slider volumeSlider;

    /// <summary>
    /// Stores the volume under "TargetVolume", which Awake reads back with a default of 1.
    /// </summary>
    public void setTargetVolume(float volume)
    {
        this.audioSource.volume = volume;
        PlayerPrefs.SetFloat("TargetVolume", volume);
    }

    public InputActionAsset inputActionList;
    InputActionMap playerInputMap;

    public GameObject objectiveScreen;
    public GameObject successScreen;
    public GameObject tutorialScreen;
    public GameObject pauseScreen;

    public GameObject trainingOptions;

    public GameObject controlsScreen;
    public Text successTrainingText;
    public Text petSuccessText;
    public Text MedalSuccessText;

    public int mapId;
    SpawnPoint[] spawnPoints;

    void Awake()
    {
        playerInputMap = inputActionList.FindActionMap("Player");
        spawnPoints = FindObjectsOfType<SpawnPoint>();
        // Restores saved rebinds for Button actions only, using keys of the form
        // "ActionName/bindingIndex", such as "Jump/0"; an empty or missing entry leaves that
        // binding as it is.
        foreach (InputAction action in playerInputMap.actions)
        {
            if (action.type == InputActionType.Button)
            {
                int bindingCount = 0;
                foreach (InputBinding ib in action.bindings)
                {
                    string overridePath = PlayerPrefs.GetString(action.name + "/" + bindingCount.ToString());
                    if (!string.IsNullOrEmpty(overridePath))
                    {
                        action.ApplyBindingOverride(bindingCount, overridePath);
                    }
                    bindingCount += 1;
                }
            }
        }

        setTargetVolume(PlayerPrefs.GetFloat("TargetVolume", 1f));
        // The slider is set after the volume is applied, so it shows the saved value.
        volumeSlider.value = audioSource.volume;
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        GameObject playerGameObject = GameObject.Find("Player");
        player = playerGameObject.GetComponent<Player>();
        // spawnPlayer needs the Player to have finished its own Start; otherwise a coroutine waits
        // for didStart.
        if (player.didStart == true)
        {
            spawnPlayer();
        }
        else
        {
            StartCoroutine(waitForPlayer());
        }
    }

    IEnumerator waitForPlayer()
    {
        yield return new WaitUntil(delegate { return player.didStart == true; });
        spawnPlayer();
    }

    List<string> inputList;


    public void spawnPlayer()
    {
        inputList = new List<string>();
        // Physics stays off until StartGame, so the player does not move while the menus are open.
        player.physicsEnabled = false;
        playerInput = GameObject.Find("Player").GetComponent<PlayerInput>();
        // The default spawn is used unless a training respawn name is stored; if no point has that
        // name, spawn is null and the player keeps its current position.
        SpawnPoint spawn = System.Array.Find<SpawnPoint>(this.spawnPoints, (SpawnPoint spawnPoint) => spawnPoint.isDefault == true);
        if (Globals.Instance.isTraining && Globals.Instance.trainingRespawnPointName != null)
        {
            spawn = spawnPoints.ToList<SpawnPoint>().Find((SpawnPoint point) => point.spawnName == Globals.Instance.trainingRespawnPointName);
        }

        if (spawn)
        {
            player.rb2d.position = spawn.GetPosition();
            Debug.Log("come on");
            player.moveToGround();
        }

        gameStarted = false;
        if (Globals.Instance.showTutorial == true)
        {
            // The flag is cleared here, so the tutorial opens on its own only once; reloading the
            // scene shows the objective screen.
            Globals.Instance.showTutorial = false;
            tutorialScreen.SetActive(true);
            InitTutorialScreen();
            objectiveScreen.SetActive(false);
        }
        else
        {
            tutorialScreen.SetActive(false);
            objectiveScreen.SetActive(true);
        }

        successScreen.SetActive(false);

        string sceneName = SceneManager.GetActiveScene().name;
        // Levels missing from LEVEL_NAMES keep whatever the label already shows.
        if (Globals.Instance.LEVEL_NAMES.ContainsKey(sceneName))
        {
            levelNameText.text = Globals.Instance.LEVEL_NAMES[sceneName];
            levelNameText.text = levelNameText.text.ToUpper();
        }
    }

    public void closeTutorial()
    {
        tutorialScreen.SetActive(false);
        // While paused, closing the tutorial does not bring the objective screen back over the
        // pause menu.
        if (!pauseScreen.activeSelf)
        {
            objectiveScreen.SetActive(true);
        }
    }

    public void openTutorial()
    {
        tutorialScreen.SetActive(true);
        InitTutorialScreen();
    }

    public void onInfiniteDashChanged(bool value)
    {
        Globals.Instance.infiniteDash = value;
    }

    public void onInfiniteMeterChanged(bool value)
    {
        Globals.Instance.infiniteMeter = value;
    }

    public void onInvincibleTargetChanged(bool value)
    {
        Globals.Instance.invincibleTargets = value;
    }

    public void showPantheon()
    {
    }

    public void TeleportToSpawnPoint(SpawnPoint spawn)
    {
        player.transform.position = spawn.GetPosition();
        if (Globals.Instance.isTraining)
        {
            // In training, the chosen point is remembered, so spawnPlayer puts the player there
            // again after a scene reload.
            Globals.Instance.trainingRespawnPointName = spawn.spawnName;
        }
    }

    void Update()
    {
        if (player.didStart == false || playerInput == null)
        {
            return;
        }


        // Pause works only once the run has started; the time scale is 0 while the pause screen is
        // open and 1 when it is closed.
        if (gameStarted == true && playerInput.actions["Pause"].triggered)
        {
            pauseScreen.SetActive(!pauseScreen.activeSelf);
            trainingOptions.SetActive(Globals.Instance.isTraining);
            controlsScreen.SetActive(false);
            Time.timeScale = pauseScreen.activeSelf ? 0f : 1f;
        }

        if (gameStarted == false)
        {
            // Before the run, the time scale is forced back to 1, and Jump either closes the
            // tutorial or starts the game.
            Time.timeScale = 1f;
            if (playerInput.actions["Jump"].triggered)
            {
                // If it's a menus input, close
                if (tutorialScreen.activeInHierarchy == true)
                {
                    closeTutorial();
                }
                else
                {
                    StartGame();
                }
            }
        }
        else
        {
            // Once the last target is down, the replay and the timer stop where the run ended.
            if (_targetsLeft > 0)
            {
                updateInputList();

                objectiveScreen.SetActive(false);
                // Le timer
                float time = Time.time - gameStartTime;
                timerText.text = Globals.formatTime(time, false);
            }

            // Le nombre de cibles
            targetsText.text = "x" + (_targetsLeft < 10 ? "0" : "") + _targetsLeft.ToString();


            // Le reset
            if (Input.GetKeyDown(KeyCode.F4) || Input.GetKeyDown("joystick button 6"))
            {
                SceneManager.LoadScene(SceneManager.GetActiveScene().name);
            }
        }
    }

    void FixedUpdate()
    {
        Player player = FindObjectOfType<Player>();

        if (player)
        {
            // MagicWater is cleared at every physics step and set again only while the player's
            // position lies inside a PolygonMesh2D polygon, so the state lasts only while the
            // player overlaps one.
            player.setPhysicState(PhysicsBehaviour.States.MagicWater, false);
            PolygonMesh2D[] polygons = FindObjectsOfType<PolygonMesh2D>();
            foreach (PolygonMesh2D polygon in polygons)
            {
                if (polygon.polygon.OverlapPoint(player.transform.position))
                {
                    player.setPhysicState(PhysicsBehaviour.States.MagicWater, true);
                }
            }
        }
    }

    /// <summary>
    /// Adds one replay entry per rendered frame in the form "buttons|x|y|frameMs". The direction is
    /// normalized, moved from -1..1 to 0..2 and scaled by 1000. Jump plus Attack while holding
    /// right, with a frame time of 0.016667 s, gives "5|2000|1000|16.667". A diagonal gives 1707 on
    /// each axis.
    /// </summary>
    void updateInputList()
    {
        int inputCode = 0;
        if (Input.GetButton("Jump"))
        {
            inputCode |= (int)Inputs.Jump;
        }

        if (Input.GetButton("Dash"))
        {
            inputCode |= (int)Inputs.Dash;
        }

        if (Input.GetButton("Attack"))
        {
            inputCode |= (int)Inputs.Attack;
        }

        Vector2 direction = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
        direction = direction.normalized;
        int horizontalVelocity = Mathf.FloorToInt((direction.x + 1f) * 1000);
        int upVelocity = Mathf.FloorToInt((direction.y + 1f) * 1000);

        inputList.Add(inputCode + "|" + horizontalVelocity + "|" + upVelocity + "|"+Mathf.FloorToInt((Time.deltaTime*1000000))/1000f);
    }

    // Démarre le jeu
    public void StartGame()
    {
        gameStarted = true;
        gameStartTime = Time.time;

        // Compter le nombre de cibles initial, afficher le compteur de cible
        GameObject[] targets = GameObject.FindGameObjectsWithTag("Target");
        // The count is taken when the run starts; if no object has the Target tag, the count is 0,
        // so no timer or replay entries are produced and endGame is never reached.
        _targetsLeft = targets.Length;

        player.physicsEnabled = true;
    }


    public void OnTargetDestroy(Target target)
    {
        // Targets destroyed before the run starts do not change the count.
        if (gameStarted)
        {
            _targetsLeft--;
            if (_targetsLeft <= 0)
            {
                endGame();
            }
            else
            {
                Debug.Log("Targets remaining: " + _targetsLeft);
            }
        }
    }

    void InitTutorialScreen()
    {
        var text = GameObject.Find("Tutorial/Bg/CenterTuto/Title").GetComponent<Text>();
        // Wraps the village name in a rich-text color tag taken from getVillageHexColor.
        text.text = "VOUS JOUEZ POUR <color=\"" + getVillageHexColor(Globals.Instance.currentVillage) + "\"> " + Globals.Instance.currentVillage.ToUpper() + "</color> ! ";
        // Turns on the child of art_container named after the village plus "_bg", for example
        // "ulmo_bg".
        GameObject.Find("art_container").transform.Find(Globals.Instance.currentVillage + "_bg").gameObject.SetActive(true);
    }

    void endGame()
    {
        // The player stops with the run, behind the success screen.
        player.physicsEnabled = false;
        successScreen.SetActive(true);
        // Shows the same elapsed time that the timer showed during the run.
        successScreen.transform.Find("Description").gameObject.GetComponent<Text>().text = Globals.formatTime(Time.time - gameStartTime, false);
        // Scores are posted only outside training.
        if (!Globals.Instance.isTraining)
        {
            StartCoroutine(sendScore());
        }

        successTrainingText.enabled = Globals.Instance.isTraining;
        PettableAnimal pettableAnimal = FindObjectOfType<PettableAnimal>();
        if (pettableAnimal)
        {
            // The pet message needs a PettableAnimal in the scene that has been pet, outside
            // training.
            petSuccessText.enabled = (!Globals.Instance.isTraining && pettableAnimal.hasBeenPet);
        }

    }

    IEnumerator sendScore()
    {
        PostScoreData scoreData = new PostScoreData();
        scoreData.externalid = Globals.Instance.externalId;
        // The time is sent in whole hundredths of a second: 12.345 s becomes 1234.
        scoreData.time = Mathf.FloorToInt((Time.time - gameStartTime) * 100);
        scoreData.village = Globals.Instance.currentVillage;
        scoreData.gameversion = "5.0";
        scoreData.mapid = mapId;
        // The replay is every entry from updateInputList, joined with "/".
        scoreData.replay = string.Join("/", inputList.ToArray());
        string jsonScore = JsonUtility.ToJson(scoreData);
        Debug.Log("jsonScore: " + jsonScore);
        string url = Globals.Instance.HENS_URL + "/events/coupe-crushrun/score";

        using UnityWebRequest request = UnityWebRequest.Put(url, jsonScore);
        request.SetRequestHeader("Content-Type", "application/json");
        yield return request.SendWebRequest();
        if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.Log(request.error);
        }
        else
        {
            Debug.Log("sent result from score post: " + request.downloadHandler.text);
            string medalText = "";
            int result;
            // The reply body is read as an integer from 1 to 5 that picks the medal message. Any
            // other number, or a body that is not a number, leaves the text empty, but the medal
            // label is still shown.
            if (int.TryParse(request.downloadHandler.text, out result))
            {
                switch (result)
                {
                    case 1:
                        medalText = "Toutes les cibles ont été touchées ! Bravo d'avoir terminé la course !";
                        break;
                    case 2:
                        medalText = "Avec ce score, vous pouvez prétendre à la médaille de Bronze !";
                        break;
                    case 3:
                        medalText = "Bien joué, vous decrochez une médaille d'argent avec ce score !";
                        break;
                    case 4:
                        medalText = "Bravo, ce score vaut une médaille d'or !";
                        break;
                    case 5:
                        medalText = "Wow ! Vous avez battu mon meilleur temps, Félicitations ! - Zed";
                        break;
                }
            }
            MedalSuccessText.gameObject.SetActive(true);
            MedalSuccessText.text = medalText;
        }
    }

    /// <summary>
    /// Returns a hex color for the four known village names, and null for any other name.
    /// </summary>
    private string getVillageHexColor(string village)
    {
        switch (village)
        {
            case "sulimo":
                return "#E88400";
            case "wilwar":
                return "#C3E255";
            case "ulmo":
                return "#83E7F0";
            case "anar":
                return "#F5684C";
            default:
                return null;
        }
    }

    public void restartGame()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void openControls()
    {
        controlsScreen.SetActive(true);
    }

    public void closeControls()
    {
        controlsScreen.SetActive(false);
    }

    public void backToMenu()
    {
        SceneManager.LoadScene("MainMenu");
    }

    public void failGame()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
    public void UpdateGameState()
    {
    }

    /// <summary>
    /// JsonUtility writes these public fields under these exact names, so renaming one changes the
    /// posted JSON.
    /// </summary>
    public struct PostScoreData
    {
        public string externalid;
        public int time;
        public string village;
        public int mapid;
        public string replay;
        public string gameversion;
    };
}
