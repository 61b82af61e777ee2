/*
 * On start, spawns a copy of PrefabObject and gives its vision checker this object's entity as
 * owner. It keeps the copy at this object's position every frame and destroys it along with this
 * object.
 */
using UnityEngine;


public class FrostElementalEffect : MonoBehaviour
{
    public GameObject PrefabObject;

    private Transform _followTarget;
    private GameObject _frostEleEffect;
    
    
    private void Start()
    {
        _followTarget = transform;

        _frostEleEffect = Instantiate(PrefabObject);
        _frostEleEffect.transform.position = _followTarget.position;
        _frostEleEffect.GetComponent<CheckObjectVisionForLocalPlayer>().Owner = GetComponent<BaseEntity>();
    }

    private void OnDestroy()
    {
        Destroy(_frostEleEffect);
    }

    private void Update()
    {
        _frostEleEffect.transform.position = _followTarget.position;
    }
}
