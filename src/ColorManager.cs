/*
 * A singleton that picks one random colour set and one random background colour on wake, writes
 * them into the shared materials, and serves the chosen set's normal and danger colours to the
 * blocks.
 */
using UnityEngine;

public class ColorManager : Singleton<ColorManager>
{
    [System.Serializable]
    public class ColorSet
    {
        public Color normalColor, dangerColor;
    }

    [SerializeField]
    private ColorSet[] colorSets;

    [SerializeField]
    private Color[] bgColors;

    [SerializeField]
    private Material colorBlockMaterial, bgMaterial;

    public GameObject destroyEffect;

    private ColorSet currentSet;

    protected override void Awake()
    {
        base.Awake();

        // Random.Range with int bounds excludes the maximum, so any index from 0 to Length minus 1
        // can come up, and both arrays need at least one entry.
        currentSet = colorSets[Random.Range(0, colorSets.Length)];
        // Changing the shared material asset recolours every renderer that uses it.
        colorBlockMaterial.color = currentSet.normalColor;
        bgMaterial.color = bgColors[Random.Range(0, bgColors.Length)];
    }
    
    public Color GetNormalColor
    {
        get { return currentSet.normalColor; }
    }

    public Color GetDangerColor
    {
        get { return currentSet.dangerColor; }
    }
}
