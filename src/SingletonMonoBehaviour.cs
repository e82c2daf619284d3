/*
 * Generic singleton base for components: Instance finds the first scene object of type T when none
 * is stored. Awake keeps the first instance across scene loads and destroys later duplicate
 * components.
 */
using UnityEngine;
 
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T> {
    protected static T instance;
    
    public static T Instance
    {
        get
        {
            if( instance == null )
            {
                instance = (T)FindObjectOfType(typeof(T));
                if (instance == null) {
                    Debug.LogWarning (typeof(T) + " is nothing");
                }
            }
            return instance;
        }
    }

    protected virtual void Awake()
    {
        // 他のゲームオブジェクトにアタッチされているか調べる
        // アタッチされている場合は破棄する。
        CheckInstance();
    }
    
    protected bool CheckInstance()
    {
        if( instance == null )
        {
            // The first component to wake becomes the instance and persists through scene loads.
            instance = (T)this;
            DontDestroyOnLoad(this);
            return true;
        }
        else if( Instance == this )
        {
            return true;
        }
        // Only the duplicate component is destroyed, not its GameObject.
        Destroy(this);
        return false;
    }
}
