/*
 * Undo step for one preference field, changed through reflection by its field name.
 */
using UnityEngine;
using System;
using UnityEngine.Events;
using System.Reflection;

namespace LevelDesigner.Undo
{
  public class ChangePref : UndoState
  {
    private object editablePref;
    private string editablePrefField;
    private object newVal;
    private object oldVal;
    private UnityAction onPrefChangedCallback;

    public ChangePref (UndoQueue undoQueue, object editablePref, string field, object newVal, object oldVal, UnityAction onPrefChangedCallback) : base (undoQueue, UndoState.Type.ChangeSelection)
    {
      this.editablePref = editablePref;
      editablePrefField = field;
      this.newVal = newVal;
      this.oldVal = oldVal;
      this.onPrefChangedCallback = onPrefChangedCallback;
    }
    
    public override void Restore ()
    {
      // Writes oldVal to the named public field and then runs the callback, if one was given, so
      // the UI can refresh.
      editablePref.GetType ().GetField (editablePrefField).SetValue (editablePref, oldVal);
      if(onPrefChangedCallback != null)
        onPrefChangedCallback.Invoke ();
    }
    
    public override UndoState GetReciprocal ()
    {
      // Swaps the new and old values, so the redo step writes newVal back.
      return new ChangePref (undoQueue, editablePref, editablePrefField, oldVal, newVal, onPrefChangedCallback).SetFriendlyName (friendlyName).MakeMinorStep (minorStep);
    }
  }
}
