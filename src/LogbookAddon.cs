/*
 * Generic base holding a data value; assigning Data calls the overridable UpdateAddon.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LogbookAddon<T> : UIBehaviour {
  private T data;

  public T Data {
    get {
      return data;
    }
    set {
      data = value;
      UpdateAddon();
    }
  }

  public virtual void UpdateAddon() {
  }
}
