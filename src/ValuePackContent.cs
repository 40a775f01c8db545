/*
 * Base view component for a value pack's content. UpdateContent stores the pack data, and the
 * generic subclass also keeps it typed as its own ValuePackData subclass.
 */
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.UI;

public class ValuePackContent : MonoBehaviour
{
    protected ValuePackData _rawData;
    public ValuePackData RawData
    {
        get { return _rawData; }
    }

    public RectMask2D mask;

    protected virtual void Awake()
    { 
    }

    protected virtual void Start()
    { 
    }

    public virtual void UpdateContent(ValuePackData data)
    {
        _rawData = data;
    }

    public virtual void OnDestroy()
    {
    }
}

public class ValuePackContent<T> : ValuePackContent where T : ValuePackData
{
    protected T _data;
    public T Data
    {
        get { return _data;}
    }

    public override void UpdateContent(ValuePackData data)
    {
        base.UpdateContent(data);
        // If data is not a T, _data becomes null while RawData still holds the data.
        _data = data as T;
    }
}
