/*
 * Controls how a character's sprite body looks by swapping and tuning materials on its renderers.
 * A variant chosen at start becomes the standard material, and later calls swap in random, gold or
 * poison looks and then restore that standard. Init runs once from Awake and gathers the Body and
 * BodySelective renderers into lists that nearly every other method loops over. Each status effect
 * (drunk, strength, speed, poison) pairs an Add method, which starts particles and a timed
 * coroutine kept in a property, with a Remove or Destroy routine that stops the particles and
 * deactivates them after a delay. Held items, pants, hair and companion balcony projection are
 * handled by separate methods that copy colours, materials and mask settings between this
 * component, the character's items and child renderers.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.U2D.Animation;

/// <summary>
/// Lives on a character's visual hierarchy and finds its Character through the parent chain.
/// Several methods call Character.Actions or Character.Components without a null check, so they
/// need a Character above this object.
/// </summary>
public class ReplaceColor : MonoBehaviour
{
    /// <summary>
    /// When true, Init picks a random entry from materialVariants as the standard material. When
    /// false, the serialized standardMaterial is kept as it is.
    /// </summary>
    [SerializeField] private bool m_randomizeMaterial = true;
    /// <summary>
    /// Set by Init through GetComponentInParent. DeColor, Golden, DeGolden,
    /// SetMaterialForShoulderArmor and the balcony sorting methods use it directly, so they need it
    /// set.
    /// </summary>
    private Character m_character;

    public Character Character { get { return m_character; } set { m_character = value; } }

    /// <summary>
    /// SetMaterialForItems writes this colour into the fill sprite's ReplacementColor property for
    /// players. SetColorForItems reads both fields on other instances found on an NPC's held items.
    /// </summary>
    [SerializeField] Color fillColor;
    [SerializeField] GameObject fillSprite;


    /// <summary>
    /// Pool used by RandomizeMaterial. When it is empty, the serialized standardMaterial is
    /// reapplied instead.
    /// </summary>
    [SerializeField] Material[] materialVariants;
    /// <summary>
    /// Init turns each of these objects into its Renderer component for m_bodyRenderers, so every
    /// entry needs a Renderer.
    /// </summary>
    [SerializeField] GameObject[] Body;
    [SerializeField] GameObject[] BodySelective;
    /// <summary>
    /// Face objects get the drunk-face material changes and balcony mask changes. Each needs a
    /// Renderer, and for balcony sorting a SpriteRenderer.
    /// </summary>
    public GameObject[] Face;
    [SerializeField] GameObject[] Head;
    public GameObject Mouth;
    /// <summary>
    /// LightsOn moves these sprites to the Player sorting layer. Balcony sorting may clear their
    /// mask interaction.
    /// </summary>
    [SerializeField] GameObject[] EyesAndMouth;

    /// <summary>
    /// Slots filled in the inspector. leftItem and rightItem copy held item materials, shoulder
    /// slots copy armor material, helmetSprite carries the SpriteMask and SortingGroup used by
    /// lights and balcony code, and Pants/PantsBehind get the fadeToBlack tint.
    /// </summary>
    [SerializeField] Renderer leftItem, rightItem, helmetItem, helmetTransformBackItem, armorItem, shoulderArmorItem1, shoulderArmorItem2, helmetSprite, helmetTransformBackSprite, armorSprite, Pants, PantsBehind;
    /// <summary>
    /// Cached by SetMaterialForItems from the held items' renderers and written back by
    /// SetColorForItems. Both are white until cached.
    /// </summary>
    private Color itemColorLeft = Color.white, itemColorRight = Color.white;
    [SerializeField] private GameObject itemAttachementLeft, itemAttachementRight;

    /// <summary>
    /// Replaced by the variant RandomizeMaterial picks. DeColor, DeGolden, the drunk face, pants
    /// and item fallbacks all restore to this material.
    /// </summary>
    [SerializeField] Material standardMaterial;
    /// <summary>
    /// ReColor picks one of these at random, so the array must hold at least one material.
    /// </summary>
    [SerializeField] Material[] weirdMaterials;
    /// <summary>
    /// RandomizeMaterial and AddPoison both point this at standardMaterial. Values written through
    /// it therefore land on the standard material object itself.
    /// </summary>
    Material poisonMaterial;
    [SerializeField] Material goldMaterial;
    [SerializeField] GameObject goldGlitter;

    [SerializeField] GameObject drunkBubblesFX, strengthFX, speedFX, poisonFX, m_clearFX;
    /// <summary>
    /// When the game's Blood setting is on, RandomizeMaterial swaps DamageSprites for the blood
    /// set. No other shown code reads these arrays.
    /// </summary>
    [SerializeField] SpriteRenderer[] m_damageTexture;
    [SerializeField] Sprite[] m_damageSprites, m_damageSpritesBlood;

    public SpriteRenderer[] DamageTexture { get => m_damageTexture; set => m_damageTexture = value; }
    public Sprite[] DamageTextureBlood { get => m_damageSpritesBlood; set => m_damageSpritesBlood = value; }

    public Sprite[] DamageSprites { get => m_damageSprites; set => m_damageSprites = value; }

    public GameObject[] FaceSprites { get => Face; set => Face = value; }

    [SerializeField]
    private SpriteRenderer m_randoHairBack;

    public SpriteRenderer m_randoHair;

    /// <summary>
    /// Records the face, head and eye objects whose mask interaction SetBalconySorting cleared.
    /// ResetBalconySorting then restores exactly those objects and leaves the others alone.
    /// </summary>
    List<GameObject> BalconyFaceMasks = new List<GameObject>();

    private bool isDrunk;

    public ParticleSystem[] m_hitGroundFX;

    /// <summary>
    /// Guards Init so the renderer lists are filled only once. The lists are appended to, so a
    /// second pass would duplicate every entry.
    /// </summary>
    private bool m_initialized;

    private List<Renderer> m_bodyRenderers = new List<Renderer>();
    private List<Renderer> m_bodyRenderersSelective = new List<Renderer>();

    public List<Renderer> BodyRenderers { get => m_bodyRenderers; }
    public List<Renderer> BodyRenderersSelective { get => m_bodyRenderersSelective; }

    public Material[] MaterialVariants { get => materialVariants; set => materialVariants = value; }

    /// <summary>
    /// Fetched from helmetSprite each time LightsOn loops.
    /// </summary>
    SpriteMask hatMask;
    SpriteMask itemMask;

    public Material mStandard { get => standardMaterial; }

    public GameObject ClearEffect { get => m_clearFX; }

    public Color m_hairColor;

    /// <summary>
    /// Colour applied to both hair sprites by SetColorForHair.
    /// </summary>
    public Color HairColor { get => m_hairColor; set => m_hairColor = value; }

    #region methods

    // constants
    const string c_visibleParticles = "VisibleParticles";
    /// <summary>
    /// Names of sorting layers, shader properties and child objects looked up elsewhere in the
    /// class.
    /// </summary>
    const string c_Player = "Player";
    const string c_replacementColor = "ReplacementColor";
    const string c_SpriteUnlitDefault = "Sprite-Unlit-Default";
    const string c_Monster = "Monster";
    const string c_MonsterArmor = "MonsterArmor";
    const string c_Teeth = "teeth";
    const string c_fadeToBlack = "fadeToBlack";

    #region effect-related properties

    /// <summary>
    /// Handles from StartCoroutine so other code can stop a running effect; StopParticlesOnDeath
    /// uses DrunkProgress this way. They stay set after the coroutine ends.
    /// </summary>
    public Coroutine PoisonRoutine { get; set; }
    public Coroutine StrengthProgress { get; set; }
    public Coroutine DrunkProgress { get; set; }
    public Coroutine SpeedProgress { get; set; }
    public GameObject StrengthFX { get => strengthFX; }
    public GameObject SpeedFX { get => speedFX; }

    #endregion

    /// <summary>
    /// Awake calls Init, but other code may call Init earlier. The m_initialized flag turns the
    /// later call into a no-op.
    /// </summary>
    private void Awake()
    {
        Init();
    }

    public void Init()
    {
        if (m_initialized) return;

        m_initialized = true;

        // assignment of renderers
        m_character = GetComponentInParent<Character>();

        // Renderer lists are built before RandomizeMaterial runs, because it assigns materials to
        // every renderer in m_bodyRenderers. An object without a Renderer would add a null entry.
        m_bodyRenderers.AddRange(Body.Select(r => r.GetComponent<Renderer>()).ToList());
        m_bodyRenderersSelective.AddRange(BodySelective.Select(r => r.GetComponent<Renderer>()).ToList());

        // default props
        if (standardMaterial != null && standardMaterial.HasProperty(c_fadeToBlack)) 
            standardMaterial.SetFloat(c_fadeToBlack, 0);

        // The fadeToBlack reset above is applied to the serialized material before it is replaced.
        // When randomizing is on, the chosen variant becomes standardMaterial next.
        if (m_randomizeMaterial) RandomizeMaterial();

        // Reading .material gives each face renderer its own material instance. Turning
        // drunkBlinking off makes a reused character start without the blinking face.
        foreach (var r in FaceSprites)
        {
            if (r.GetComponent<Renderer>().material.HasProperty("drunkBlinking"))
            {
                r.GetComponent<Renderer>().material.SetInt("drunkBlinking", 0);
            }
        }

        // Puts the bubble system and all its child systems back to normal speed, undoing the
        // doubled speed that DrunkEffects sets.
        if (drunkBubblesFX != null)
        {
            var m = drunkBubblesFX.GetComponent<ParticleSystem>().main;
            m.simulationSpeed = 1;

            foreach (ParticleSystem p in drunkBubblesFX.GetComponentsInChildren<ParticleSystem>())
            {
                var pm = p.main;
                pm.simulationSpeed = 1;
            }
        }
    }

    /// <summary>
    /// Editor context-menu entry. It rebuilds m_bodyRenderers from Body so it also works before
    /// Init has run; the selective list is not touched.
    /// </summary>
    [ContextMenu("Randomize")]
    public void RandomizeMaterialMenu()
    {
        m_bodyRenderers.Clear();
        m_bodyRenderers.AddRange(Body.Select(r => r.GetComponent<Renderer>()).ToList());
        RandomizeMaterial();
    }

    /// <summary>
    /// x selects the variant; -1 means random. With three variants, Random.Range(0, 3) on ints
    /// returns 0, 1 or 2, because the upper bound is exclusive. An explicit x must lie within the
    /// array.
    /// </summary>
    public void RandomizeMaterial(int x = -1)
    {
        if (MaterialVariants.Length != 0)
        {
            if (x == -1)
                x = UnityEngine.Random.Range(0, materialVariants.Length);

            Material material = MaterialVariants[x];
            // The chosen variant becomes both standardMaterial and poisonMaterial, so every later
            // restore and poison pass uses it.
            standardMaterial = material;
            poisonMaterial = standardMaterial;
            foreach (var r in m_bodyRenderers)
            {
                // After assignment, reading r.material yields a per-renderer copy. Damage,
                // drunk-face and poison values are zeroed on that copy. drunkFaceAlpha is also
                // zeroed through sharedMaterial, which every renderer using it shares.
                r.material = material;

                if (r.material.HasProperty("_DamageState"))
                    r.material.SetFloat("_DamageState", 0);

                if (r.material.HasProperty("DamageState"))
                    r.material.SetFloat("DamageState", 0);

                if (r.GetComponent<Renderer>().sharedMaterial.HasProperty("drunkFaceAlpha"))
                    r.GetComponent<Renderer>().sharedMaterial.SetFloat("drunkFaceAlpha", 0);

                if (r.GetComponent<Renderer>().material.HasProperty("_drunkFaceAlpha"))
                    r.GetComponent<Renderer>().material.SetFloat("_drunkFaceAlpha", 0);

                if (r.GetComponent<Renderer>().material.HasProperty("fadeToTargetPoisonColor"))
                    r.GetComponent<Renderer>().material.SetFloat("fadeToTargetPoisonColor", 0);
            }

            // The blood sprite swap happens only in this branch, when variants exist.
            if (GameManager.Instance.Blood)
                DamageSprites = DamageTextureBlood;
        }
        else
        {
            // Without variants, the current standardMaterial is reapplied and the same effect
            // properties are zeroed. The sharedMaterial writes first check that the material is
            // not null.
            Material m = standardMaterial;

            foreach (var r in m_bodyRenderers)
            {
                r.material = m;

                if (r.sharedMaterial != null && r.sharedMaterial.HasProperty("DamageState"))
                    r.sharedMaterial.SetFloat("DamageState", 0);

                if (r.material.HasProperty("_drunkFaceAlpha"))
                    r.material.SetFloat("_drunkFaceAlpha", 0);

                if (r.sharedMaterial != null && r.sharedMaterial.HasProperty("drunkFaceAlpha"))
                    r.sharedMaterial.SetFloat("drunkFaceAlpha", 0);

                if (r.GetComponent<Renderer>().material.HasProperty("fadeToTargetPoisonColor"))
                    r.GetComponent<Renderer>().material.SetFloat("fadeToTargetPoisonColor", 0);
            }
        }
    }

    /// <summary>
    /// Picks one weird material at random and puts it on the body, leaving armor and clothing
    /// alone. The chosen asset itself is modified for blobs, so that colour stays on the asset for
    /// anything else that uses it.
    /// </summary>
    public void ReColor()
    {
        int r = UnityEngine.Random.Range(0, weirdMaterials.Length);
        Material m = weirdMaterials[r];

        // For Blob enemies, the standard material's colour property is copied into the weird
        // material's newColor, so the new look keeps the blob's own tint.
        if(m_character != null && m_character.Stats.CharacterType == CharacterTypes.Enemy && m_character.Stats.EnemyType == CharacterStats.EnemyTypes.Blob)
        {
            // special color behaviour for slimes
            m.SetColor("newColor", standardMaterial.GetColor("Color_B7C00683"));
        }

        foreach (var r2 in m_bodyRenderers)
        {
            // Renderers whose current material name contains "rmor" keep it. Renderers named
            // "body" are also skipped when their SpriteResolver category is anything other than
            // "Nude", so clothed torsos keep their material.
            if (!r2.material.name.Contains("rmor")
                && !r2.material.name.Contains("rmor"))
            {
                if (r2.name.Contains("body")
                    && r2.gameObject.TryGetComponent(out SpriteResolver resolver)
                    && resolver.GetCategory() != "Nude")
                    continue;

                r2.material = m;
            }

            // AdjustMaterial is called once for every renderer that has _DamageState and a
            // Character, so one ReColor can trigger it several times.
            if(m_character != null && r2.material.HasProperty("_DamageState"))
            {
                Character.Actions.AdjustMaterial();
            }
        }

        if (poisonFX != null)
        {
            poisonFX.SetActive(false);
        }
    }

    /// <summary>
    /// Undoes ReColor. Clear particles play, then every renderer whose material name lacks "rmor"
    /// gets standardMaterial again. Unlike ReColor, clothed "body" renderers are not skipped here.
    /// </summary>
    public void DeColor()
    {
        ClearFX();

        foreach (var r in m_bodyRenderers)
        {
            if (!r.material.name.Contains("rmor"))
            {
                r.material = standardMaterial;
            }

            if (r.sharedMaterial.HasProperty("DamageState"))
            {
                Character.Actions.AdjustMaterial();
            }
        }
    }

    /// <summary>
    /// m_duration is passed to DrunkEffects, which turns on blinking and faster bubbles after 80%
    /// of it. Each face renderer goes back to standardMaterial. When the material exposes the drunk
    /// face offset property, the alpha is set to 0.7 through sharedMaterial.
    /// </summary>
    public void AddDrunkFace(float m_duration)
    {
        drunkBubblesFX.SetActive(true);
        drunkBubblesFX.GetComponent<ParticleSystem>().Play();

        foreach (var r in Face.Select(r => r.GetComponent<Renderer>()))
        {
            r.material = standardMaterial;

            if (Character != null && r.sharedMaterial.HasProperty("DamageState"))
                Character.Actions.AdjustMaterial();

            if (Character != null && r.sharedMaterial.HasProperty("_DamageState"))
                Character.Actions.AdjustMaterial();

            if (r.sharedMaterial.HasProperty("drunkFaceOffset"))
                r.sharedMaterial.SetFloat("drunkFaceAlpha", 0.7f);

            if (r.sharedMaterial.HasProperty("_drunkFaceOffset"))
                r.sharedMaterial.SetFloat("_drunkFaceAlpha", 0.7f);
        }

        // Kept so StopParticlesOnDeath can stop the delayed blinking.
        DrunkProgress = StartCoroutine(DrunkEffects(m_duration));
    }

    /// <summary>
    /// Bubbles are deactivated only after DestroyDrunkParticles waits 2 s, so bubbles already
    /// spawned can finish. The face alpha is set back to 0 through sharedMaterial.
    /// </summary>
    public void RemoveDrunkFace()
    {
        StartCoroutine(DestroyDrunkParticles());

        foreach (var r in Face.Select(r => r.GetComponent<Renderer>()))
        {
            r.material = standardMaterial;

            if (r.sharedMaterial.HasProperty("DamageState") && Character)
                Character.Actions.AdjustMaterial();

            if (r.sharedMaterial.HasProperty("drunkFaceOffset"))
                r.sharedMaterial.SetFloat("drunkFaceAlpha", 0);

            if (r.sharedMaterial.HasProperty("_drunkFaceOffset"))
                r.sharedMaterial.SetFloat("_drunkFaceAlpha", 0);

            // This reset and the particle stop below sit inside the per-face loop. They run once
            // per Face entry, each pass applying the same blinking reset, stop and speed reset.
            foreach (var r2 in FaceSprites)
            {
                if (r2.GetComponent<Renderer>().material.HasProperty("drunkBlinking"))
                {
                    r2.GetComponent<Renderer>().material.SetInt("drunkBlinking", 0);
                }
            }

            ParticleSystem ps = drunkBubblesFX.GetComponent<ParticleSystem>();
            ps.Stop();
            var m = ps.main;
            m.simulationSpeed = 1;

            foreach (ParticleSystem p in drunkBubblesFX.GetComponentsInChildren<ParticleSystem>())
            {
                var main = p.main;
                main.simulationSpeed = 1;
                p.Stop();
            }
        }
    }

    /// <summary>
    /// Starts the aura and schedules StrengthProgressRoutine. With a duration of 10, after 8 s the
    /// cap rises to 40 particles and the system runs at double speed. Nothing happens when
    /// strengthFX is unassigned.
    /// </summary>
    public void AddStrengthFX(float strengthDuration)
    {
        if (strengthFX != null)
        {
            strengthFX.SetActive(true);
            strengthFX.GetComponent<ParticleSystem>().Play();

            StrengthProgress = StartCoroutine(StrengthProgressRoutine(strengthDuration));
        }
    }

    /// <summary>
    /// Acts only while the effect is visible. Emission stops at once, and DestroyStrengthParticles
    /// puts back 15 particles and speed 1 a second later, then hides the object.
    /// </summary>
    public void RemoveStrengthFX()
    {
        if (strengthFX != null && strengthFX.activeSelf)
        {
            ClearFX();
            strengthFX.GetComponent<ParticleSystem>().Stop();
            StartCoroutine(DestroyStrengthParticles());
        }
    }

    /// <summary>
    /// Starts the effect in a quiet state: the first child is disabled and both cap and emission
    /// rate are 10. SpeedEffects raises them to 30 and enables the child after 80% of the duration.
    /// </summary>
    public void AddSpeedFX(float speedDuration)
    {
        if (speedFX != null)
        {
            ParticleSystem speedParticles = speedFX.GetComponent<ParticleSystem>();
            speedParticles.gameObject.transform.GetChild(0).gameObject.SetActive(false);
            var main = speedParticles.main;
            main.maxParticles = 10;
            var em = speedParticles.emission;
            em.rateOverTime = 10;
            speedFX.SetActive(true);
            speedFX.GetComponent<ParticleSystem>().Play();

            SpeedProgress = StartCoroutine(SpeedEffects(speedDuration));
        }
    }

    /// <summary>
    /// Stops both the root and first-child systems. DestroySpeedParticles hides the object 2 s
    /// later.
    /// </summary>
    public void RemoveSpeedFX()
    {
        if (speedFX != null && speedFX.activeSelf)
        {
            ClearFX();
            speedFX.GetComponent<ParticleSystem>().Stop();
            speedFX.transform.GetChild(0).gameObject.GetComponent<ParticleSystem>().Stop();
            StartCoroutine(DestroySpeedParticles());
        }
    }

    /// <summary>
    /// poisonMaterial is reassigned to standardMaterial on every pass, so _Blood and DamageState
    /// are written onto the standard material. When several renderers carry DamageState, the last
    /// one wins. For example, values 0.2 then 0.5 leave 0.5.
    /// </summary>
    public void AddPoison(float poisonDuration)
    {
        foreach (var r in m_bodyRenderers)
        {
            poisonMaterial = standardMaterial;

            // makes sure that the body parts look different with blood if needed
            poisonMaterial.SetFloat("_Blood", GameManager.Instance.Blood ? 1 : 0);


            if (poisonMaterial.HasProperty("DamageState") && r.material.HasProperty("DamageState"))
            {
                float d = r.material.GetFloat("DamageState");
                poisonMaterial.SetFloat("DamageState", d);
            }

            // Force reset the poison color on body parts
            if (r.gameObject.TryGetComponent(out SpriteResolver resolver)
                && resolver.GetCategory() != "Nude")
            {
                // Clothed parts have their poison fade zeroed on both the shared material and
                // their own copy, so the tint shows only on bare parts.
                r.sharedMaterial.SetFloat("fadeToTargetPoisonColor", 0);
                r.material.SetFloat("fadeToTargetPoisonColor", 0);
            }
        }

        // Only one poison run at a time. A call while one is active refreshes materials but does
        // not extend it; RestartPoison and UpdatePoisonRoutine change the timing instead.
        if (!m_poisonActive)
        {
            PoisonRoutine = StartCoroutine(PoisonProgressNew(poisonDuration));
        }
    }

    /// <summary>
    /// Same skip rules as ReColor, but with goldMaterial and glitter shown. AdjustMaterial may run
    /// twice for a renderer that exposes both damage property names.
    /// </summary>
    public void Golden()
    {
        goldGlitter.SetActive(true);

        foreach (var r in m_bodyRenderers)
        {
            if (!r.material.name.Contains("rmor"))
            {
                if (r.name.Contains("body") && r.gameObject.TryGetComponent(out SpriteResolver resolver) && resolver.GetCategory() != "Nude")
                    continue;

                r.material = goldMaterial;
            }

            if (r.sharedMaterial.HasProperty("DamageState"))
            {
                Character.Actions.AdjustMaterial();
            }

            if (r.material.HasProperty("_DamageState"))
            {
                Character.Actions.AdjustMaterial();
            }
        }
    }

    /// <summary>
    /// Hides the glitter and puts standardMaterial back on every renderer whose material name lacks
    /// "rmor". Clothed body parts are included.
    /// </summary>
    public void DeGolden()
    {
        goldGlitter.SetActive(false);

        foreach (var r in m_bodyRenderers)
        {
            if (!r.material.name.Contains("rmor"))
            {
                r.material = standardMaterial;
            }

            if (r.sharedMaterial.HasProperty("DamageState"))
            {
                Character.Actions.AdjustMaterial();
            }

            if (r.material.HasProperty("_DamageState"))
            {
                Character.Actions.AdjustMaterial();
            }
        }
    }

    /// <summary>
    /// LightsOut and LightsOn switch the character's FogTarget between two fixed local positions.
    /// Both do nothing without a Character.
    /// </summary>
    public void LightsOut()
    {
        if (Character == null)
            return;
        Character.Components.FogTarget.transform.localPosition = new Vector3 (0.2f, 0.3f, 0);
    }

    public void LightsOn()
    {
        if(Character == null)
        {
            return;
        }
        Character.Components.FogTarget.transform.localPosition = new Vector3(2.03f, -0.29f, 0f);

        // Moves each eye and mouth sprite to the Player layer. The hat mask is reconfigured with
        // the same values on every pass, so an empty array leaves the mask untouched. helmetSprite
        // must carry a SpriteMask.
        foreach (var r in EyesAndMouth)
        {
            r.GetComponent<SpriteRenderer>().sortingLayerName = c_Player;

            hatMask = helmetSprite.GetComponent<SpriteMask>();
            hatMask.frontSortingLayerID = -1628607475;
            hatMask.frontSortingOrder = 106;
            hatMask.backSortingLayerID = -1628607475;
            hatMask.backSortingOrder = 101;
        }
    }

    /// <summary>
    /// Waits 1 s so emitted particles can fade. It then resets the cap and speed that
    /// StrengthProgressRoutine raised, so the next activation starts from the base values.
    /// </summary>
    public IEnumerator DestroyStrengthParticles()
    {
        yield return new WaitForSeconds(1f);

        var main = strengthFX.GetComponent<ParticleSystem>().main;
        main.maxParticles = 15;
        main.simulationSpeed = 1;
        strengthFX.SetActive(false);
    }

    public IEnumerator DestroySpeedParticles()
    {
        yield return new WaitForSeconds(2f);

        speedFX.SetActive(false);
    }

    public IEnumerator DestroyDrunkParticles()
    {
        yield return new WaitForSeconds(2f);
        drunkBubblesFX.SetActive(false);
    }

    /// <summary>
    /// Winds down every running effect when the character dies. Speed particles are not stopped
    /// here and are only hidden after the 2 s delay. The drunk coroutine is stopped so its delayed
    /// blinking cannot start after death.
    /// </summary>
    public void StopParticlesOnDeath()
    {
        if (strengthFX != null && strengthFX.activeSelf)
        {
            strengthFX.GetComponent<ParticleSystem>().Stop();
            StartCoroutine(DestroyStrengthParticles());
            var main = strengthFX.GetComponent<ParticleSystem>().main;
            main.maxParticles = 15;
        }
        if (speedFX != null && speedFX.activeSelf)
        {
            StartCoroutine(DestroySpeedParticles());
        }
        if (drunkBubblesFX != null && drunkBubblesFX.activeSelf)
        {
            drunkBubblesFX.GetComponent<ParticleSystem>().Stop();
            StartCoroutine(DestroyDrunkParticles());

            if (DrunkProgress != null)
                StopCoroutine(DrunkProgress);
        }

        if (poisonFX != null)
        {
            poisonFX.SetActive(false);
        }

        // Clears the blinking poison flash that UpdatePoison sets in its last stage.
        foreach (var b in BodyRenderers)
        {
            if (b.material.HasProperty("isBlinking"))
            {
                b.material.SetFloat("isBlinking", 0);
            }
        }
    }

    /// <summary>
    /// Writes the colours cached by SetMaterialForItems back to the held items. When a held item is
    /// itself an NPC, the fill colours of that NPC's own held items are also restored from their
    /// ReplaceColor components. This goes one level deep only.
    /// </summary>
    public void SetColorForItems()
    {
        if (Character == null)
            return;
        if (Character.Stats.ItemInSecondHand != null && Character.Stats.ItemInSecondHand.Renderer != null)
        {
            Character.Stats.ItemInSecondHand.Renderer.color = itemColorLeft;
            if (Character.Stats.ItemInSecondHand.GetComponent<NPC>() != null)
            {
                if (Character.Stats.ItemInSecondHand.GetComponent<NPC>().Stats.HasWeapon && Character.Stats.ItemInSecondHand.GetComponent<NPC>().Stats.WeaponItem.Renderer != null && Character.Stats.ItemInSecondHand.GetComponent<NPC>().Stats.WeaponItem.GetComponent<ReplaceColor>() != null && Character.Stats.ItemInSecondHand.GetComponent<NPC>().Stats.WeaponItem.GetComponent<ReplaceColor>().fillSprite != null)
                {
                    ReplaceColor otherInstance = Character.Stats.ItemInSecondHand.GetComponent<NPC>().Stats.WeaponItem.GetComponent<ReplaceColor>();
                    otherInstance.fillSprite.GetComponent<SpriteRenderer>().color = otherInstance.fillColor;
                }
                if (Character.Stats.ItemInSecondHand.GetComponent<NPC>().Stats.ItemInSecondHand != null && Character.Stats.ItemInSecondHand.GetComponent<NPC>().Stats.ItemInSecondHand.Renderer != null && Character.Stats.ItemInSecondHand.GetComponent<NPC>().Stats.ItemInSecondHand.GetComponent<ReplaceColor>() != null && Character.Stats.ItemInSecondHand.GetComponent<NPC>().Stats.ItemInSecondHand.GetComponent<ReplaceColor>().fillSprite != null)
                {
                    ReplaceColor otherInstance = Character.Stats.ItemInSecondHand.GetComponent<NPC>().Stats.ItemInSecondHand.GetComponent<ReplaceColor>();
                    otherInstance.fillSprite.GetComponent<SpriteRenderer>().color = otherInstance.fillColor;
                }
            }
        }
        // HasWeapon is taken to mean WeaponItem is set; the left-hand branch checks for null
        // instead.
        if (Character.Stats.HasWeapon && Character.Stats.WeaponItem.Renderer != null)
        {
            Character.Stats.WeaponItem.Renderer.color = itemColorRight;
            if (Character.Stats.WeaponItem.GetComponent<NPC>() != null)
            {
                if (Character.Stats.WeaponItem.GetComponent<NPC>().Stats.HasWeapon && Character.Stats.WeaponItem.GetComponent<NPC>().Stats.WeaponItem.Renderer != null && Character.Stats.WeaponItem.GetComponent<NPC>().Stats.WeaponItem.GetComponent<ReplaceColor>() != null && Character.Stats.WeaponItem.GetComponent<NPC>().Stats.WeaponItem.GetComponent<ReplaceColor>().fillSprite != null)
                {
                    ReplaceColor otherInstance = Character.Stats.WeaponItem.GetComponent<NPC>().Stats.WeaponItem.GetComponent<ReplaceColor>();
                    otherInstance.fillSprite.GetComponent<SpriteRenderer>().color = otherInstance.fillColor;
                }
                if (Character.Stats.WeaponItem.GetComponent<NPC>().Stats.ItemInSecondHand != null && Character.Stats.WeaponItem.GetComponent<NPC>().Stats.ItemInSecondHand.Renderer != null && Character.Stats.WeaponItem.GetComponent<NPC>().Stats.ItemInSecondHand.GetComponent<ReplaceColor>() != null && Character.Stats.WeaponItem.GetComponent<NPC>().Stats.ItemInSecondHand.GetComponent<ReplaceColor>().fillSprite != null)
                {
                    ReplaceColor otherInstance = Character.Stats.WeaponItem.GetComponent<NPC>().Stats.ItemInSecondHand.GetComponent<ReplaceColor>();
                    otherInstance.fillSprite.GetComponent<SpriteRenderer>().color = otherInstance.fillColor;
                }
            }
        }
    }

    /// <summary>
    /// Caches held item colours for every character type first, so SetColorForItems works for NPCs
    /// too. The material copying below runs only for players.
    /// </summary>
    public void SetMaterialForItems()
    {
        if (Character == null)
            return;
        if (Character.Stats.WeaponItem != null && Character.Stats.WeaponItem.Renderer != null)
        {
            itemColorRight = Character.Stats.WeaponItem.Renderer.color;
        }
        if (Character.Stats.ItemInSecondHand != null && Character.Stats.ItemInSecondHand.Renderer != null)
        {
            itemColorLeft = Character.Stats.ItemInSecondHand.Renderer.color;
        }

        if (Character.Stats.CharacterType != CharacterTypes.Player)
            return;

        if (fillSprite != null)
        {
            fillSprite.GetComponent<Renderer>().material.SetColor(c_replacementColor, fillColor);
        }

        if (Character.Stats.ItemInSecondHand != null && Character.Stats.ItemInSecondHand.Renderer != null)
        {
            // The held item's material is mirrored onto the matching hand slot. Items still using
            // Sprite-Unlit-Default get standardMaterial instead.
            if (!Character.Stats.ItemInSecondHand.Renderer.material.name.Contains(c_SpriteUnlitDefault))
            {
                leftItem.material = Character.Stats.ItemInSecondHand.Renderer.material;
            }
            else
            {
                leftItem.material = standardMaterial;
            }
        }

        // Monster items, whose names contain Monster but not MonsterArmor, have every child sprite
        // except "teeth" tinted with the Enemy component's skinColor. The item must carry an Enemy
        // component.
        if (Character.Stats.ItemInSecondHand != null && Character.Stats.ItemInSecondHand.ItemName.Contains(c_Monster) && !Character.Stats.ItemInSecondHand.ItemName.Contains(c_MonsterArmor))
        {
            Color col = Character.Stats.ItemInSecondHand.gameObject.GetComponent<Enemy>().skinColor;

            SpriteRenderer[] renderers = Character.Stats.ItemInSecondHand.gameObject.GetComponentsInChildren<SpriteRenderer>();

            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i].name != c_Teeth)
                {
                    renderers[i].color = col;
                }
            }
        }

        if (Character.Stats.HasWeapon && Character.Stats.WeaponItem.Renderer != null)
        {
            if (!Character.Stats.WeaponItem.Renderer.material.name.Contains(c_SpriteUnlitDefault))
            {
                rightItem.material = Character.Stats.WeaponItem.Renderer.material;
            }
            else
            {
                rightItem.material = standardMaterial;
            }
        }

        if (Character.Stats.HasWeapon && Character.Stats.WeaponItem.Renderer != null && Character.Stats.WeaponItem.ItemName.Contains(c_Monster) && !Character.Stats.WeaponItem.ItemName.Contains(c_MonsterArmor))
        {
            Color col = Character.Stats.WeaponItem.gameObject.GetComponent<Enemy>().skinColor;

            SpriteRenderer[] renderers = Character.Stats.WeaponItem.gameObject.GetComponentsInChildren<SpriteRenderer>();

            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i].name != c_Teeth)
                {
                    renderers[i].color = col;
                }
            }
        }
    }

    /// <summary>
    /// Both shoulder slots receive the same material object, read from the current armor renderer.
    /// shoulderArmorItem2 must be set whenever shoulderArmorItem1 is.
    /// </summary>
    public void SetMaterialForShoulderArmor()
    {
        if (shoulderArmorItem1 != null && Character.Stats.CurrentArmorInstance != null)
        {
            var mat = Character.Stats.CurrentArmorInstance.Renderer.material;
            shoulderArmorItem1.material = mat;
            shoulderArmorItem2.material = mat;
        }
    }

    /// <summary>
    /// Resets both pants renderers to standardMaterial, then writes value into fadeToBlack on each
    /// renderer's own copy. A value of 0 leaves the colour unchanged; UntintPants sets 0.
    /// </summary>
    public void ColorInPants(float value)
    {
        if (!Pants)
            return;

        Material m = standardMaterial;
        Pants.material = m;
        PantsBehind.material = m;

        if (Pants.material.HasProperty(c_fadeToBlack))
        {
            Pants.material.SetFloat(c_fadeToBlack, value);
        }

        if (PantsBehind.material.HasProperty(c_fadeToBlack))
        {
            PantsBehind.material.SetFloat(c_fadeToBlack, value);
        }
    }

    /// <summary>
    /// Sets fadeToBlack back to 0 without replacing the material.
    /// </summary>
    public void UntintPants()
    {
        if (!Pants)
            return;


        if (Pants.material.HasProperty(c_fadeToBlack))
        {
            Pants.material.SetFloat(c_fadeToBlack, 0);
        }

        if (PantsBehind.material.HasProperty(c_fadeToBlack))
        {
            PantsBehind.material.SetFloat(c_fadeToBlack, 0);
        }
    }

	/// <summary>
	/// Returns true as soon as any body renderer's material equals the poison, gold or any weird
	/// material.
	/// </summary>
	private bool IsUsingOtherMaterial()
	{
		if (m_bodyRenderers.Any(r => r.material == poisonMaterial) ||
		m_bodyRenderers.Any(r => r.material == goldMaterial) ||
		m_bodyRenderers.Any(r => weirdMaterials.Any(w => w == r.material)))
		{
			return true;
		}
		return false;
	}

    /// <summary>
    /// Sets both the sprite tint and the shader colour property on the front and back hair
    /// renderers.
    /// </summary>
    public void SetColorForHair()
    {
        m_randoHair.color = m_hairColor;
        m_randoHairBack.color = m_hairColor;

        m_randoHair.material.SetColor("Color_B7C00683", m_hairColor);
        m_randoHairBack.material.SetColor("Color_B7C00683", m_hairColor);
    }

    /// <summary>
    /// Extra renderers that ResetCompanionBalconyMaterials also clears. The list must be non-null.
    /// </summary>
    public List<Renderer> AdditionalRenderers;

    /// <summary>
    /// True while a poison coroutine runs. AddPoison checks it before starting another.
    /// </summary>
    public bool m_poisonActive;

    /// <summary>
    /// Poison in four equal stages. A duration of 8 gives a step of 8 / 100 * 25 = 2 s, with fade
    /// values 0.4, 0.6, 0.8 and then 1 with blinking. heal skips only the first effect burst.
    /// </summary>
    public IEnumerator PoisonProgress(float m_poisonDuration, bool heal = false)
    {
        m_poisonActive = true;

        // case 1
        UpdatePoison(0.4f);

        if (!heal)
        {
            PlayPoisonFX();
        }


        float step = m_poisonDuration / 100f * 25f;
        yield return new WaitForSeconds(step);

        // case 2
        UpdatePoison(0.6f);
        PlayPoisonFX();
        yield return new WaitForSeconds(step);

        // case 3
        UpdatePoison(0.8f);
        PlayPoisonFX();
        yield return new WaitForSeconds(step);

        // case 4
        UpdatePoison(1f, true);
        PlayPoisonFX();
        yield return new WaitForSeconds(step);

        m_poisonActive = false;
        UpdatePoison(1f);
    }

    /// <summary>
    /// Remaining poison time, shared by PoisonProgressNew and UpdatePoisonRoutine. Writing it while
    /// a run is active shortens or lengthens that run.
    /// </summary>
    float m_currentTime = 0;
    /// <summary>
    /// StartCoroutine runs the coroutine up to its first yield immediately, so it sets the
    /// remaining time to total before UpdatePoisonRoutine overwrites it with duration. Stage
    /// thresholds still come from total. With total 10 and duration 4, the first frame lands in
    /// stage 3 at 0.8.
    /// </summary>
    public void RestartPoison(float duration, float total)
    {
        PoisonRoutine = StartCoroutine(PoisonProgressNew(total));
        UpdatePoisonRoutine(duration, false);
    }

    /// <summary>
    /// Counts down every frame and maps the remaining time to a stage. With a duration of 8: above
    /// 6 is stage 1 (0.4), above 4 is stage 2 (0.6), above 2 is stage 3 (0.8), and the rest is
    /// stage 4 (1, blinking). prev starts at 0, so the first frame always counts as a change and
    /// plays the effect.
    /// </summary>
    public IEnumerator PoisonProgressNew(float duration)
    {
        m_poisonActive = true;

        // case 1
        UpdatePoison(0.4f);
        m_currentTime = duration;
        int curCase = 0;
        int prev = curCase;

        while(m_currentTime > 0)
        {
            yield return null;

            m_currentTime -= Time.deltaTime;

            if (m_currentTime > 0.75f * duration)
            {
                curCase = 1;
            }
            else if (m_currentTime > 0.5f * duration)
            {
                curCase = 2;
            }
            else if (m_currentTime > 0.25f * duration)
            {
                curCase = 3;
            }
            else
            {
                curCase = 4;
            }

            if(curCase != prev)
            {

                float val = curCase switch
                {
                    3 => 0.8f,
                    2 => 0.6f,
                    1 => 0.4f,
                    _ => 1f
                };

                UpdatePoison(val, curCase == 4);

                // The heal flag suppresses the effect burst for one stage change only and is then
                // cleared.
                if (!m_heal)
                {
                    PlayPoisonFX();
                }

                prev = curCase;
                m_heal = false;
            }
        }

        // At the end, blinking is turned off and the fade is left at 1.
        m_poisonActive = false;
        m_currentTime = 0;
        UpdatePoison(1f);
    }

    bool m_heal = false;
    /// <summary>
    /// Lets other code reset the remaining time of a running poison. heal hides the effect on the
    /// next stage change.
    /// </summary>
    public void UpdatePoisonRoutine(float newDuration, bool heal = false)
    {
        m_currentTime = newDuration;
        m_heal = heal;
    }

    /// <summary>
    /// Sets blinking on or off on every body copy. The fade value is then written to each body copy
    /// that supports it. Renderers named "body" whose SpriteResolver category is not "Nude" then
    /// have the fade written back to 0 through sharedMaterial.
    /// </summary>
    public void UpdatePoison(float val, bool blink = false)
    {
        foreach (var b in BodyRenderers)
        {
            if (b.material.HasProperty("isBlinking")) 
            { 
                 b.material.SetInt("isBlinking", blink ? 1 : 0);
            }
        }

        foreach (var b in BodyRenderers)
        {
            if (b.material.HasProperty("fadeToTargetPoisonColor"))
            {
                b.material.SetFloat("fadeToTargetPoisonColor", val);

                if (b.name.Contains("body") && b.gameObject.TryGetComponent(out SpriteResolver resolver) && resolver.GetCategory() != "Nude")
                {
                    b.sharedMaterial.SetFloat("fadeToTargetPoisonColor", 0);
                }
            }
        }
    }

    /// <summary>
    /// With a Character, it sets the Damaged parameter, gives the poison effect the character's
    /// scale so a flipped character flips the effect, and triggers DamageReceived on enemies.
    /// Without one, it plays "hurt" on a local Animator, which must exist.
    /// </summary>
    void PlayPoisonFX()
    {
        if (poisonFX != null)
        {
            if(Character != null)
            {
                Character.Components.Animator.SetAnimatorParameter("Damaged", true);
                poisonFX.transform.localScale = Character.gameObject.transform.localScale;
                if(Character.Stats.CharacterType == CharacterTypes.Enemy)
                {
                    Character.Components.Animator.SetAnimatorTrigger("DamageReceived");
                }
            }
            else
            {
                gameObject.GetComponent<Animator>().Play("hurt");
            }

            poisonFX.SetActive(true);
            poisonFX.GetComponent<ParticleSystem>().Play();
        }
    }

    /// <summary>
    /// Clears only the blinking flag; fade values set by UpdatePoison stay.
    /// </summary>
    public void DePoison()
    {
        foreach (var b in BodyRenderers)
        {
            if (b.material.HasProperty("isBlinking"))
            {
                b.material.SetInt("isBlinking", 0);
            }
        }
    }

    /// <summary>
    /// Waits 80% of the duration, so 10 s becomes 8 s. It then turns on face blinking and doubles
    /// the speed of the bubble systems as a warning that the effect is ending.
    /// </summary>
    private IEnumerator DrunkEffects(float m_duration)
    {
        m_duration = (m_duration / 100f) * 80f;

        yield return new WaitForSeconds(m_duration);

        foreach (var r in FaceSprites)
        {
            if (r.GetComponent<Renderer>().material.HasProperty("drunkBlinking"))
            {
                r.GetComponent<Renderer>().material.SetInt("drunkBlinking", 1);
            }
        }

        var main = drunkBubblesFX.GetComponent<ParticleSystem>().main;
        main.simulationSpeed = 2;

        foreach (ParticleSystem p in drunkBubblesFX.GetComponentsInChildren<ParticleSystem>())
        {
            var main2 = p.main;
            main2.simulationSpeed = 2;
        }
    }

    /// <summary>
    /// Same 80% timing as DrunkEffects. The later burst with 40 particles at double speed is undone
    /// by DestroyStrengthParticles.
    /// </summary>
    private IEnumerator StrengthProgressRoutine(float m_duration)
    {
        m_duration = (m_duration / 100f) * 80f;

        yield return new WaitForSeconds(m_duration);

        var main = strengthFX.GetComponent<ParticleSystem>().main;
        main.maxParticles = 40;
        main.simulationSpeed = 2;
    }

    public void ClearFX()
    {
        if(m_clearFX)
            m_clearFX.GetComponent<ParticleSystem>().Play();
    }

    /// <summary>
    /// After 80% of the duration, the cap and emission rate go from 10 to 30 and the first child
    /// system is enabled, undoing the quiet start from AddSpeedFX.
    /// </summary>
    private IEnumerator SpeedEffects(float m_duration)
    {
        m_duration = (m_duration / 100f) * 80f;

        yield return new WaitForSeconds(m_duration);

        var main = speedFX.GetComponent<ParticleSystem>().main;
        main.maxParticles = 30;
        speedFX.gameObject.transform.GetChild(0).gameObject.SetActive(true);
        ParticleSystem speedParticles = speedFX.GetComponent<ParticleSystem>();
        var em = speedParticles.emission;
        em.rateOverTime = 30;
    }

    /// <summary>
    /// Plays every landing particle system; the array must be assigned.
    /// </summary>
    public void HitGroundFXPlay()
    {
        foreach (var fx in m_hitGroundFX)
        {
            fx.Play();
        }
    }

    public Color eatFXColor;

    #region companion balconies

    /// <summary>
    /// Apply appropriate materials to gpus for the balconies projection when a companion spawns
    /// </summary>
    public void SetCompanionBalconyMaterials()
    {
        // Non-enemies first get balcony sorting. Every SpriteRenderer under the character then
        // receives the projection amount from the BalconyGenerator on SegmentManager's balcony
        // object.
        if (Character == null)
            return;

        if(Character.Stats.CharacterType != CharacterTypes.Enemy)
            SetBalconySorting();

        var rnd = Character.gameObject.GetComponentsInChildren<UnityEngine.SpriteRenderer>();
        foreach (var item in rnd)
        {
            if (item.material.HasProperty("Balcony_Projection_Amount"))
            {
                float val = SegmentManager.Instance.Balcony.GetComponent<BalconyGenerator>().ProjectionAmount;
                item.material.SetFloat("Balcony_Projection_Amount", val);
            }
        }
    }

    /// <summary>
    /// Apply appropriate materials to gpus for the balconies projection when a companion UNspawns
    /// </summary>
    public void ResetCompanionBalconyMaterials()
    {
        // Undoes the projection on a narrower set: body renderers, AdditionalRenderers and sprites
        // under the two item attachments. Other child sprites keep their value.
        if (Character == null)
            return;

        if (Character.Stats.CharacterType != CharacterTypes.Enemy)
            ResetBalconySorting();

        foreach (var item in BodyRenderers)
        {
            if (item.material.HasProperty("Balcony_Projection_Amount"))
            {
                item.material.SetFloat("Balcony_Projection_Amount", 0);
            }
        }

        foreach (var item in AdditionalRenderers)
        {
            if (item.material.HasProperty("Balcony_Projection_Amount"))
            {
                item.material.SetFloat("Balcony_Projection_Amount", 0);
            }
        }

        if (itemAttachementLeft != null)
        {
            var rnd2 = itemAttachementLeft.GetComponentsInChildren<UnityEngine.SpriteRenderer>();
            foreach (var item in rnd2)
            {
                if (item.material.HasProperty("Balcony_Projection_Amount"))
                {
                    item.material.SetFloat("Balcony_Projection_Amount", 0);
                }
            }
        }

        if (itemAttachementRight != null)
        {
            var rnd2 = itemAttachementRight.GetComponentsInChildren<UnityEngine.SpriteRenderer>();
            foreach (var item in rnd2)
            {
                if (item.material.HasProperty("Balcony_Projection_Amount"))
                {
                    item.material.SetFloat("Balcony_Projection_Amount", 0);
                }
            }
        }
    }

    

    /// <summary>
    /// Turns on the SortingGroup of the helmet sprite, reached through
    /// Character.Components.ColorReplacer. Face, head and eye sprites drawn outside a mask are
    /// switched to no mask and recorded for the reset.
    /// </summary>
    public void SetBalconySorting()
    {
        if (Character.Components.ColorReplacer.helmetSprite != null)
        {
            Character.Components.ColorReplacer.helmetSprite.GetComponent<SortingGroup>().enabled = true;
        }

        foreach (var r in Face)
        {
            if (r.GetComponent<SpriteRenderer>().maskInteraction == SpriteMaskInteraction.VisibleOutsideMask)
            {
                r.GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.None;
                BalconyFaceMasks.Add(r);
            }
        }

        foreach (var r in Head)
        {
            if (r.GetComponent<SpriteRenderer>().maskInteraction == SpriteMaskInteraction.VisibleOutsideMask)
            {
                r.GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.None;
                BalconyFaceMasks.Add(r);
            }
        }

        foreach (var r in EyesAndMouth)
        {
            if (r.GetComponent<SpriteRenderer>().maskInteraction == SpriteMaskInteraction.VisibleOutsideMask)
            {
                r.GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.None;
                BalconyFaceMasks.Add(r);
            }
        }
    }

    /// <summary>
    /// Turns the helmet SortingGroup off. Recorded sprites that are still at no mask are set back
    /// to VisibleOutsideMask; sprites changed in the meantime are left as they are.
    /// </summary>
    public void ResetBalconySorting()
    {
        if (Character.Components.ColorReplacer.helmetSprite != null)
        {
            Character.Components.ColorReplacer.helmetSprite.GetComponent<SortingGroup>().enabled = false;
        }

        foreach (var r in BalconyFaceMasks)
        {
            if (r.GetComponent<SpriteRenderer>().maskInteraction == SpriteMaskInteraction.None)
            {
                r.GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
            }
        }
    }

    #endregion
    #endregion
}
