/*
 * Holds a keg still, then starts its fuse once when the camera's trigger touches it, and keeps the
 * keg alive across scene loads.
 */
using LuckyTower;
using LuckyTower.Sound;
using UnityEngine;

public class KegActivation : MonoBehaviour
{
    private bool fuseOn;
    private const string cameraTag = "MainCamera";

    // Start is called before the first frame update
    void Start()
    {
        GetComponent<Rigidbody2D>().gravityScale = 0;
    }
    
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag(cameraTag) && !fuseOn)
        {
            startFuse();
            
        }
    }
    
    void startFuse()
    {
        fuseOn = true;

        GetComponentInParent<Animator>().SetBool("startFuse",true);

        // DontDestroyOnLoad works only on root objects, so the keg's parent is detached first.
        transform.parent.parent = null;

        DontDestroyOnLoad(transform.parent);
    }

}
