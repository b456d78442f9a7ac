/// <summary>
/// Scrolls this object left at speed units per second and, once its x drops below leftBorder, jumps
/// it to just right of picToGoBehind so two pictures can leapfrog endlessly, swapping in a new
/// texture on each wrap when loadRandomPic is set.
/// </summary>
public class StartScreenTwoPics : UnityEngine.MonoBehaviour {
    public float leftBorder;
    public UnityEngine.Transform picToGoBehind;
    public bool loadRandomPic;
    private UnityEngine.Transform tr;
    public float speed = 1;
    private void Start() {
      tr = GetComponent<UnityEngine.Transform>();
    }
    private void LateUpdate() {
        tr.position += UnityEngine.Vector3.left * speed * UnityEngine.Time.deltaTime;
        if (tr.position.x < leftBorder)
        {
            MoveBack();
            SwitchPic();
        }
    }
    private void CreateRandomPicData() { }
    private void SwitchPic(){
        if (!loadRandomPic)
        {
            return;
        }
        GetComponent<UnityEngine.MeshRenderer>().material.mainTexture = LoadRandomPicture();
    }
    private UnityEngine.Texture2D LoadRandomPicture()
    {
      return new UnityEngine.Texture2D(
        2,
        2,
        UnityEngine.TextureFormat.RGB24,
        false
      );
    }
    private void MoveBack() {
        UnityEngine.Vector3 v = tr.position;
        // Lands 95% of the other picture's x scale to its right, so the two overlap slightly; e.g.
        // other at x=3 with scale 10 gives x=12.5.
        v.x = picToGoBehind.position.x + picToGoBehind.localScale.x * 0.95f;
        tr.position = v;
    }
}
