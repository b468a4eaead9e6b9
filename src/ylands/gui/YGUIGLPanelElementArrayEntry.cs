using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using ylands.scripts;

namespace ylands.gui {
	/// <summary>
	/// Row for a whole array field; every change except the moves builds a new array and assigns it
	/// back to the field.
	/// </summary>
	public class YGUIGLPanelElementArrayEntry : YGUIGLPanelElement {

		public override void InitElement(IYFieldInfo fieldInfo, object eobject, string name) {
			base.InitElement(fieldInfo, eobject, name);
		}

		public void OnAddEntry() {
			Array origArray = (Array) FieldInfo.GetValue(ParentObject);		// original array
			Type origType = FieldInfo.FieldType.GetElementType();		// type of original array elements

			Array newArray = Array.CreateInstance(origType, origArray.Length + 1);		// new array, one more element
			for (int i = 0; i < origArray.Length; i ++) {		// copy all original values
				newArray.SetValue(origArray.GetValue(i), i);
			}

			Type newType;		// type of the new array element
			// For an abstract element type, the concrete subtype marked DefaultClass is used, else
			// the first one found.
			if (origType.IsAbstract) {		// abstract type => there is some concrete type most likely to use

				int defaultTypeID = 0;		// by default use the first concrete type in the list

				var types = new List<Type>();
				ReflectionUtil.ForEachLoadedType(delegate(Type type) {
					if (!type.IsAbstract	&&	origType.IsAssignableFrom(type)) {
						if (type.HasAttribute<DefaultClassAttribute>(false)) {
							// If several types carry DefaultClass, the last one found wins.
							defaultTypeID = types.Count;
						}
						types.Add(type);
					}
				});

				// Needs at least one concrete assignable type loaded, or indexing the empty list
				// throws.
				newType = types[defaultTypeID];
			}
			else {
				newType = origType;		// not an abstract type => use it directly
			}

			var newElement = DefaultValueFactory.Create(newType);		// derive the new element from the type

			newArray.SetValue(newElement, origArray.Length);		// set the new element as the last one of the new array
			FieldInfo.SetValue(ParentObject, newArray);		// set the new array to the original field

			RefreshPanel();		// refresh the game logics panel
		}

		public void OnCloneEntry(YGUIGLPanelElement element) {
			Array origArray = (Array) FieldInfo.GetValue(ParentObject);		//orig value
			Type origType = FieldInfo.FieldType.GetElementType();		//type

			Array newArray = Array.CreateInstance(origType, origArray.Length + 1);		//one more lenngth
			ArrayElementFieldInfo fieldInfo = element.FieldInfo as ArrayElementFieldInfo;
			//copy all original values
			int newArrayIdx = 0;
			// Skips one slot at the cloned index, e.g. cloning index 1 of [a,b,c] fills slots
			// 0,2,3 to give [a,_,b,c].
			for (int origArrayIdx = 0; origArrayIdx < origArray.Length; origArrayIdx ++) {
				if (fieldInfo.ArrayID == origArrayIdx) {		//add new element after orig value
					newArrayIdx ++;
				}
				newArray.SetValue(origArray.GetValue(origArrayIdx), newArrayIdx);
				newArrayIdx ++;
			}

			object origElement = origArray.GetValue(fieldInfo.ArrayID);
			object elementClone = origElement.MakeDeepCopy();

			// The deep copy fills the skipped slot, so it sits before the original, which has
			// moved one place down.
			newArray.SetValue(elementClone, fieldInfo.ArrayID);		//set the new element
			FieldInfo.SetValue(ParentObject, newArray);		//set new value list

			RefreshPanel();		//refresh game logics panel

		}

		public void OnMoveEntryUp(YGUIGLPanelElement element) {

			ArrayElementFieldInfo fieldInfo = element.FieldInfo as ArrayElementFieldInfo;
			Array tmparray = (Array)FieldInfo.GetValue(ParentObject);		//original array

			// The first element cannot move up.
			if (fieldInfo.ArrayID == 0) {
				return;
			}

			// Swaps in place in the array the field holds, so no reassignment is needed.
			object tmp = tmparray.GetValue(fieldInfo.ArrayID);
			tmparray.SetValue(tmparray.GetValue(fieldInfo.ArrayID - 1), fieldInfo.ArrayID);
			tmparray.SetValue(tmp, fieldInfo.ArrayID - 1);

			RefreshPanel();		// refresh the game logics panel
		}

		public void OnMoveEntryDown(YGUIGLPanelElement element) {

			ArrayElementFieldInfo fieldInfo = element.FieldInfo as ArrayElementFieldInfo;
			Array tmparray = (Array)FieldInfo.GetValue(ParentObject);		//original array

			// The last element cannot move down.
			if (fieldInfo.ArrayID == tmparray.Length - 1) {
				return;
			}

			object tmp = tmparray.GetValue(fieldInfo.ArrayID);
			tmparray.SetValue(tmparray.GetValue(fieldInfo.ArrayID + 1), fieldInfo.ArrayID);
			tmparray.SetValue(tmp, fieldInfo.ArrayID + 1);

			RefreshPanel();		// refresh the game logics panel
		}

		public void OnMoveEntryRemove(YGUIGLPanelElement element) {

			ArrayElementFieldInfo fieldInfo = element.FieldInfo as ArrayElementFieldInfo;
			Array origArray = (Array)FieldInfo.GetValue(ParentObject);		// original array
			Type origType = FieldInfo.FieldType.GetElementType();		// type of the elements of the original array
			// Removing from [a,b,c] at index 1 copies a to slot 0 and c to slot 1, giving [a,c].
			Array newArray = Array.CreateInstance(origType, origArray.Length - 1);		// new array with one less element

			for (int origArrayIdx = 0; origArrayIdx < origArray.Length; origArrayIdx ++) {
				int newArrayIdx = origArrayIdx;
				int i = origArrayIdx;
				if (origArrayIdx == fieldInfo.ArrayID) {		// skip the compared element
					continue;
				}
				if (origArrayIdx > fieldInfo.ArrayID) {		// copy values before and after element 
					newArrayIdx--;
				}
				newArray.SetValue(origArray.GetValue(i), newArrayIdx);		// copy
			}

			FieldInfo.SetValue(ParentObject, newArray);		// set the new array to the original field

			RefreshPanel();		// refresh the game logics panel
		}
	}
}
