/*
 * In Start, this hooks the Button on the same object to one Will_ToAndroid call chosen by
 * AdTypeSelect; later changes to AdTypeSelect have no effect.
 */
using UnityEngine;
using UnityEngine.UI;

public class ADInterface : MonoBehaviour
{
    public ADType AdTypeSelect;
    // Start is called before the first frame update
    void Start()
    { 
        // The Button must sit on this same object, because GetComponent does not search children.
        Button btn= transform.GetComponent<Button>();
        switch (AdTypeSelect)
        {           
            case ADType.广告接口:
                btn.onClick.AddListener(Will_ToAndroid.ShowAD);
                break;
            case ADType.退出接口:
                btn.onClick.AddListener(Will_ToAndroid.ExitGame);
                break;
            case ADType.广告视频接口:
                btn.onClick.AddListener(Will_ToAndroid.ShowVideoAD);
                break;
            default:
                break;
        }
    }
}
