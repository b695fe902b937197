/*
 * Each time its object is enabled, this shows an ad through Will_ToAndroid, but only once a
 * Will_GameManager instance exists. AdTypeSelect picks the call, and any ADType value other than
 * the two handled here does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ADHelperActive : MonoBehaviour
{
    public ADType AdTypeSelect;


    // Start is called before the first frame update
    void Start()
    {

    }

    private void OnEnable()
    {
        // This skips the ad while Will_GameManager.Instance is still null, which is the case
        // before that manager registers itself in its Awake.
        if (Will_GameManager.Instance!=null)
        {            
        switch (AdTypeSelect)
        {
            case ADType.广告接口:
                    Will_ToAndroid.ShowAD();
                    Debug.Log("所挂物体的名字" + transform.name + "      展示广告");
                break;
            case ADType.广告视频接口:                  
                    Will_ToAndroid.ShowVideoAD();
                    Debug.Log("所挂物体的名字" + transform.name + "      视频广告");
                    break;
            default:
                break;
        }

        }
    }

}
