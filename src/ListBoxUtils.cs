using System;
using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;
using UnityEngine;
using iGUI;
using static KeyboardManger;

/// <summary>
/// A class for assigning entity fields to widget value, 
/// and iGUIScrollView tile.
/// </summary>
public static class iGUIExtensions {
    public class iGUIUserData {
        public readonly object data;
        public readonly string placeHolder;
        public readonly iGUIElement nextTabElement;
        public TouchScreenKeyboardType touchScreenKeyboardType;
        public iGUIButton button;
        private readonly iGUIElement element;

        public iGUIUserData (object data, iGUIElement element, string placeHolder = null, TouchScreenKeyboardType touchScreenKeyboardType = TouchScreenKeyboardType.Default) {
            this.data = data;
            this.element = element;
            this.placeHolder = placeHolder;
            this.touchScreenKeyboardType = touchScreenKeyboardType;
            if (placeHolder != null) {
                createCallbackButton ();
            }
        }

        /// <summary>
        /// An invisible button is laid over the field on layer 100 and takes the taps, while the
        /// field itself is made passive. Tapping opens the native keyboard instead of the in-app
        /// text editor.
        /// </summary>
        private void createCallbackButton () {
            iGUIContainer parent = element.transform.parent.GetComponent <iGUIContainer> ();
            button = parent.addElement <iGUIButton> ();
            button.setLayer (100);
            button.positionAndSize = element.positionAndSize;
            button.setOpacity (0);
            parent.refreshRect ();
            element.passive = true;
            element.setOpacity (2);
            button.clickCallback = (elem) => {
                element.setLabelColor (Color.black);
                if ((element.GetType ()) == typeof(iGUITextfield)) {
                    iGUITextfield el = (iGUITextfield)element;
                    KeyboardManagerContainer km = new KeyboardManagerContainer ();
                    // When the field still shows the placeholder, the keyboard opens empty, so the
                    // placeholder text never becomes part of the typed value.
                    km.keyboard = TouchScreenKeyboard.Open ((el.value == placeHolder) ? null : el.value, touchScreenKeyboardType, false, false, false, false, placeHolder);
                    km.onKeyboardText += (text) => {
                        el.setValue (text);
                    };
                    km.onKeyboardFinished += (text) => {
                        el.setValue (text);
                        // Finishing with empty text goes through the cancel path, which puts the
                        // placeholder back.
                        if (string.IsNullOrEmpty (el.value)) {
                            km.triggerOnKeyboardCancelled (string.Empty);
                        }
                    };
                    km.onKeyboardCancelled += (c) => {
                        // A ValueChange event is raised before the placeholder is restored, so the
                        // bound record gets the empty text and not the placeholder.
                        if (el.value == string.Empty) {
                            el.triggerEvent ("ValueChange");
                            el.value = (placeHolder != null) ? placeHolder : string.Empty;
                        }
                    };
                } else if ((element.GetType ()) == typeof(iGUITextarea)) {
                    iGUITextarea el = (iGUITextarea)element;
                    KeyboardManagerContainer km = new KeyboardManagerContainer ();
                    km.keyboard = TouchScreenKeyboard.Open ((el.value == placeHolder) ? null : el.value, TouchScreenKeyboardType.Default, false, true, false, false, placeHolder);
                    km.onKeyboardText += (text) => {el.setValue (text);};
                    km.onKeyboardFinished += (text) => {
                        el.setValue (text);
                        if (string.IsNullOrEmpty (el.value)) {
                            km.triggerOnKeyboardCancelled (string.Empty);
                        }
                    };
                    km.onKeyboardCancelled += (d) => {
                        if (el.value == string.Empty) {
                            el.triggerEvent ("ValueChange");
                            el.value = (placeHolder != null) ? placeHolder : string.Empty;
                        }
                    };
                  
            } else if ((element.GetType ()) == typeof(iGUIPasswordField)) {
                    iGUIPasswordField el = (iGUIPasswordField)element;
                    KeyboardManagerContainer km = new KeyboardManagerContainer ();
                    km.keyboard = TouchScreenKeyboard.Open ((el.value == placeHolder) ? null : el.value, TouchScreenKeyboardType.Default, false, false, true, false, placeHolder);
                    km.onKeyboardText += (text) => {el.setValue (text);};
                    km.onKeyboardFinished += (text) => {
                        el.setValue (text);
                        if (string.IsNullOrEmpty (el.value)) {
                            km.triggerOnKeyboardCancelled (string.Empty);
                        }
                    };
                    km.onKeyboardCancelled += (e) => {
                        if (el.value == string.Empty) {
                            el.triggerEvent ("ValueChange");
                            el.value = (placeHolder != null) ? placeHolder : string.Empty;
                        }
                    };
                } else if ((element.GetType ()) == typeof(iGUINumberField)) {
                    iGUINumberField el = (iGUINumberField)element;
                    KeyboardManagerContainer km = new KeyboardManagerContainer ();
                    // The number pad opens with the field's current text, and every keystroke is
                    // parsed with float.Parse; empty text counts as 0.
                    km.keyboard = TouchScreenKeyboard.Open (el.strValue, TouchScreenKeyboardType.NumberPad, false, false, false, false, placeHolder);
                    km.onKeyboardText += (text) => {el.setValue (string.IsNullOrEmpty (text) ? 0 : float.Parse (text));};
                    km.onKeyboardFinished += (text) => {el.setValue (string.IsNullOrEmpty (text) ? 0 : float.Parse (text));};
                }
            };
        }
    }

    public static void bind (this iGUIElement element, object entity, string fieldName) {
        bind (element, entity, fieldName, null, TouchScreenKeyboardType.Default);
    }

    /// <summary>
    /// Links the widget's value to a public property named fieldName on the entity. Each
    /// ValueChange writes the widget's value to the property, converted to the property's type.
    /// Binding fails with a logged error if the property or the ValueChange event is missing.
    /// </summary>
    public static void bind (this iGUIElement element, object entity, string fieldName, string placeHolder, TouchScreenKeyboardType touchScreenKeyboardType = TouchScreenKeyboardType.Default) {
        //Get entity type
        Type type = entity.GetType ();
        //Get the field associated
        System.Reflection.PropertyInfo fInfo = type.GetProperty (fieldName);
        //Check if it has a field and a value change event
        if (fInfo == null) {
            Debug.LogError (element + " cannot be bound: Type '" + type + "' does not contain field '" + fieldName + "'.");        
            return;
        }
        Type fieldType = fInfo.PropertyType;
        Type elemType = element.GetType ();
        if (!element.getEventNames ().Contains ("ValueChange")) {
            Debug.LogError (element + " cannot be bound: It does not contain a ValueChange event.");
            return;
        }
        // A placeholder turns on the tap button and keyboard handling in iGUIUserData.
        element.userData = new iGUIUserData (entity, element, placeHolder, touchScreenKeyboardType);
        iGUIUserData userData = (iGUIUserData)element.userData;
        //Help with the placeholder text
        if (element.getEventNames ().Contains ("Focus") && element.getEventNames ().Contains ("Blur")) {
            iGUIEventCallback focusCallback = (elem) => {
                // On focus, the placeholder is cleared so the user starts typing in an empty
                // field.
                if (element.getValue <string> () == userData.placeHolder) {
                    element.setValue<string> (string.Empty);
                }
                element.setLabelColor (Color.black);
            };
            iGUIEventCallback blurCallback = (elem) => {
                // On blur with empty text, ValueChange stores the empty text in the record before
                // the placeholder is shown again.
                if (element.getValue <string> () == string.Empty) {
                    element.triggerEvent ("ValueChange");
                    element.setValue<string> ((userData.placeHolder != null) ? userData.placeHolder : string.Empty);
                }
            };
            elemType.GetField ("focusCallback").SetValue (element, focusCallback);
            elemType.GetField ("blurCallback").SetValue (element, blurCallback);
        }
        //UpdateValue callback
        iGUIEventCallback valueChangeCallback = (elem) => {
            object newValue;
            if (elemType != typeof(iGUIDropDownList)) {
                newValue = elemType.GetField ("value").GetValue (element);
                //Change the value type from the entity field to the widget type if necessary
                Type newValueType = newValue.GetType ();
                if (fieldType != newValueType) {
                    if (fieldType == typeof(string) && newValueType != typeof(string)) { 
                        newValue = newValue.ToString ();
                    } else {
                        // Values that are not strings go through decimal.Parse of their text, so a
                        // numeric property accepts the widget's text or number; empty text counts as
                        // 0. Other text that is not a number throws.
                        newValue = System.Convert.ChangeType (newValue.ToString () == string.Empty ? 0m : decimal.Parse (newValue.ToString ()), fieldType);
                    }
                }
            } else {
                iGUIDropDownList ddl = (iGUIDropDownList)element;
                // Dropdowns store the text of the selected option, not its index.
                newValue = ddl.options [ddl.selectedIndex].text;
            }
            fInfo.SetValue (userData.data, newValue, null);
        };
        elemType.GetField ("valueChangeCallback").SetValue (element, valueChangeCallback);
        //Set a initial value to the widget
        if (elemType != typeof(iGUIDropDownList)) {
            System.Reflection.FieldInfo field = elemType.GetField ("value");
            object fieldValue = field.GetValue (element);
            object valueToSet = fInfo.GetGetMethod ().Invoke (entity, null);
            //Conversions that might be needed
            if (fieldType == typeof(string) && field.FieldType != typeof(string)) {
                // An empty or null string leaves the widget's own number.
                valueToSet = string.IsNullOrEmpty ((string)valueToSet) ? fieldValue : System.Convert.ChangeType (decimal.Parse (valueToSet.ToString ()), field.FieldType);
            } else if (field.FieldType == typeof(string)) {
                // A text widget shows the property's value as text. An empty or null value counts as
                // no value, so the placeholder is shown instead.
                valueToSet = ((valueToSet == null || string.IsNullOrEmpty (valueToSet.ToString ()))) ? null : valueToSet.ToString ();
            }
            field.SetValue (element, valueToSet != null ? valueToSet : userData.placeHolder != null ? userData.placeHolder : fieldValue);
            // This compares references. ValueChange is raised when the shown value is not the
            // placeholder string itself, so the record is synced right away.
            if (field.GetValue (element) != userData.placeHolder) {
                element.triggerEvent ("ValueChange");
            }
        } else {
            int index = -1;
            iGUIDropDownList el = (iGUIDropDownList)element;
            for (int i = 0; i < el.options.Count; i++) {
                GUIContent content = el.options [i];
                // The option whose text equals the property is selected. With no match the current
                // selection stays, and the event below writes that option's text into the
                // property.
                if (content.text == (string)fInfo.GetGetMethod ().Invoke (entity, null)) {
                    index = i;
                    break;
                }
            }
            if (index != -1) {
                el.selectedIndex = index;
            }
            element.triggerEvent ("ValueChange");
        }
    }

    public static iGUIUserData getUserData (this iGUIElement element) {
        return (iGUIUserData)element.userData;
    }

    /// <summary>
    /// Get the value of an iGUIElement.
    /// Make sure that the type is right or it will produce an exception
    /// </summary>
    /// <param name="element">Element.</param>
    public static T getValue <T> (this iGUIElement element) {
        Type type = element.GetType ();
        System.Reflection.FieldInfo valueField = type.GetField ("value");
        try {
            // On a cast failure the error is logged and default(T) is returned instead of
            // throwing.
            return (T)valueField.GetValue (element);
        } catch (Exception e) {
            Debug.LogError ("Could not use extension method getValue on this object: " + e.Message);
        }
        return default(T);
    }


    /// <summary>
    /// Set the value of an iGUIElement.
    /// Make sure that the type is right or it will produce an exception
    /// </summary>
    /// <param name="element">Element.</param>
    public static void setValue <T> (this iGUIElement element, T value) {
        Type type = element.GetType ();
        System.Reflection.FieldInfo valueField = type.GetField ("value");
        try {
            valueField.SetValue (element, value);
        } catch (Exception e) {
            Debug.LogError ("Could not use extension method setValue on this object: " + e.Message);
        }
    }
}
/// <summary>
/// A class to improve the basic iGUIScrollView
/// </summary>
public static class iGUIScrollViewExtensions {
    /// <summary>
    /// Per scroll view state: the items, the live tiles and the last scroll position. It is stored
    /// in userData.
    /// </summary>
    public class Data <T> where T : BaseEntity {
        public bool isReady;
        public List <T> backingList = new List <T> ();
        public List <ListBoxPrefabTile> tiles = new List <ListBoxPrefabTile> ();
        public Vector2 lastScrollPosition = Vector2.zero;
        public Vector2 baseArea;
        public int maxTiles;
    }

    public interface ISmartRenderableTile {
        void onRecycle ();

        void onReinitialize ();
    }

    private static Data <T> initData <T> (this iGUIScrollView scrollView, List <T> backingList) where T : BaseEntity {
        Data <T> userData = new Data <T>();
        userData.backingList = backingList;
        scrollView.userData = userData;
        return userData;
    }

    public static Data <T> getData <T> (this iGUIScrollView scrollView) where T : BaseEntity {
        return (Data <T>)scrollView.userData;
    }

    public delegate void OnReadyForArgs <T> (T entity, ListBoxPrefabTile tile, ref object[] args)
    where T : BaseEntity;

    public static void setTileList <T> (this iGUIScrollView scrollView, List <T> backingList, ListBoxPrefabTile tilePrefab, OnReadyForArgs <T> onReadyForArgs = null, bool startAtBottom = false, float scrollTime = 0)
        where T : BaseEntity {
        // The build is deferred to the view's init callback. It rebuilds every time init runs,
        // replacing any earlier tiles.
        scrollView.initCallback = (sv) => {
            if (scrollView == null)
                return;

            scrollView.removeAll ();
            if (backingList.All (x => x.requires_forward_delete != 0)) {
                iGUILabel noneFoundLabel = scrollView.addElement<iGUILabel> ();
                noneFoundLabel.setWidth (1);
                noneFoundLabel.setHeight (1);
                noneFoundLabel.style.alignment = TextAnchor.UpperCenter;
                noneFoundLabel.setY (scrollView.getAbsoluteRect ().y + scrollView.itemsMargin.vertical);
                noneFoundLabel.setLabelColor (Color.white);
                noneFoundLabel.setBackgroundColor (Color.white);
                noneFoundLabel.setShadowDisplacement (new Vector2 (0.1f, 0.1f));
                noneFoundLabel.setDynamicFontSize (0.1f);
                noneFoundLabel.style.fontSize = 32;
                noneFoundLabel.localize ("_Global.NoneFound");
                return;
            }
            if (scrollView.getData <T> () != null) {
                scrollView.setAreaSize (false, false, scrollView.getAbsoluteRect ().width, scrollView.getAbsoluteRect ().height);
                scrollView.refreshRect ();
            }
            // Items flagged with requires_forward_delete other than 0 are dropped before any tile
            // is built, so tile indexes refer to the filtered list, not to the list the caller
            // passed. A list whose items are all flagged got the "none found" label above.
            backingList = backingList.Where (x => x.requires_forward_delete == 0).ToList ();
            Data <T> data = scrollView.initData <T> (backingList);
            Vector2 dummyTileSize = getDummyTileSize (scrollView, tilePrefab); //Get the tile size based on a spawned and destroyed dummy;
            Rect absoluteRect = scrollView.getAbsoluteRect ();
            //Calculate and round up the number of maximum allowed tiles
            float maxTiles = absoluteRect.height / (dummyTileSize.y + scrollView.itemsMargin.vertical);
            //Add an extra tile for an offset;
            int roundedMaxTiles = Mathf.RoundToInt (maxTiles);
            // One or two spare tiles beyond what fits on screen, so a tile can be recycled off one
            // edge while the next is already in view. Example: a 500 high view with 100 high tiles
            // and 0 margin gives 5.0, rounded 5, not above 5.0, so 7 tiles; 4.6 rounds to 5, which
            // is above 4.6, so 6 tiles.
            int totalTiles = roundedMaxTiles > maxTiles ? roundedMaxTiles + 1 : roundedMaxTiles + 2;
            data.baseArea = new Vector2 (scrollView.areaWidth, scrollView.areaHeight);
            data.maxTiles = totalTiles;
            //------LIST BOX ADJUST LOGIC ------//
            int startIndex = 0;
            //START AT BOTTOM, IF NEEDED
            if (startAtBottom) {
                // When starting at the bottom, the first tile shows the item totalTiles from the
                // end, so the last item has a tile. With 20 items and 7 tiles the start index is
                // 13; with fewer items than tiles it stays 0.
                startIndex = (backingList.Count >= totalTiles) ? backingList.Count - totalTiles : 0;
            }
            int index = startIndex;
            //Create the tiles
            float lastYPosition = 0, top = scrollView.itemsMargin.top, bottom = scrollView.itemsMargin.bottom, vertical = top + bottom;
            for (int i = 0; i < totalTiles && i < backingList.Count; i++) {
                ListBoxPrefabTile listBoxPrefabTile = (ListBoxPrefabTile)GameObject.Instantiate (tilePrefab);
                object[] args = null;
                if (onReadyForArgs != null) {
                    onReadyForArgs (backingList [index], listBoxPrefabTile, ref args);
                }
                listBoxPrefabTile.initialize (scrollView, backingList [index], args);
                listBoxPrefabTile.index = index;
                listBoxPrefabTile.container.setHeight (dummyTileSize.y);
                listBoxPrefabTile.container.setWidth (dummyTileSize.x);
                // The first tile sits at the top margin; each later tile is one tile height plus
                // the top and bottom margins below the previous one, the step smartRender uses.
                float y = ((index == startIndex) ? 0 : lastYPosition);
                listBoxPrefabTile.container.setY (y + top);
                lastYPosition += dummyTileSize.y + vertical;
                data.tiles.Add (listBoxPrefabTile);
                index++;
            }
            scrollView.refreshRect ();
            // The scroll area only covers the tiles created so far. smartRender grows it by one
            // tile step each time a tile is recycled downward and shrinks it when recycling
            // upward.
            scrollView.setAreaHeight (false, index * (dummyTileSize.y + vertical)); 
            scrollView.setAreaWidth (false, dummyTileSize.x);
            if (startAtBottom) {
                foreach (ListBoxPrefabTile tile in data.tiles) {
                    // At the bottom start, tiles are moved to index times the tile step, so their
                    // positions match the item they show and scrollToBottom lands on the last
                    // item.
                    tile.container.setY (tile.index * (dummyTileSize.y + vertical));
                }
                scrollView.scrollToBottom (scrollTime);
            }
            scrollView.refreshRect ();
            data = scrollView.getData <T> ();
            data.isReady = true;
        };
    }

    public static int getHighestTileIndex <T> (this iGUIScrollView scrollView) where T : BaseEntity {
        Data <T> data = scrollView.getData <T> ();
        if (data == null || !data.isReady)
            return -1;
        var tiles = data.tiles;
        if (tiles.Count == 0)
            return -1;
        int highest = tiles [0].index;
        foreach (ListBoxPrefabTile tile in tiles) {
            if (tile.index > highest)
                highest = tile.index;
        }
        return highest;
    }

    public static void smartRender <T> (this iGUIScrollView scrollView) where T : BaseEntity {
        Data <T> data = scrollView.getData <T> ();
        if (data == null || !data.isReady)
            return;
        List <T> backingList = data.backingList;
        List <ListBoxPrefabTile> tiles = data.tiles;
        bool hasChanged = false;
        //Get the direction of the scollplane
        float direction = scrollView.scrollPosition.y - data.lastScrollPosition.y;
        // With no vertical movement since the last call nothing is recycled, and
        // lastScrollPosition is not updated.
        if (direction == 0)
            return;
        // Only the y movement matters, so this is updated before tiles move, and the next call
        // measures from here.
        data.lastScrollPosition = scrollView.scrollPosition;
        foreach (ListBoxPrefabTile tile in tiles) {
            //Take care of scrolling up and down the file
            //Positions are relative to the current scrollView position
            //We only need to know if the tile has reached the top or bottom of the scroll view
            Rect listRect = scrollView.getAbsoluteRect ();     
            Rect tileRect = tile.container.getAbsoluteRect ();
            float tileY = tileRect.y;
            float tileH = tileRect.height;
            float vertical = scrollView.itemsMargin.vertical;
            //If we're scrolling down, we position the tile that if out of position-ish to the bottom
            if (direction > 0) {
                //Check if it's out of bounds (Y axis)
                if (tileY + tileH <= listRect.y) {
                    //Get the new tile index number
                    int newIndex = tiles [0].index;
                    //Find the highest Y position tile in our tileset
                    float yPosition = tiles [0].container.rect.y;
                    // The recycled tile moves below the lowest tile and takes the next index after
                    // the highest index in the set. This relies on the tiles showing consecutive
                    // indexes.
                    foreach (var t in tiles) {
                        //Find the tile with the highest Y position
                        if (t.container.rect.y > yPosition)
                            yPosition = t.container.rect.y;
                        if (t.index > newIndex)
                            newIndex = t.index;
                    }
                    newIndex++;
                    //Don't go further than the backing list
                    if (newIndex >= backingList.Count)
                        continue;

                  //Position the tile in the newest position, with respect to the highest index
                    tile.index = newIndex;
                    tile.container.setY (yPosition + tileH + vertical);
                    scrollView.areaHeight += tileH + vertical;
                    hasChanged = true;
                    tile.onRecycle (backingList [newIndex]);
                }
            }
            //Scrolling upwards logic
            else if (direction < 0) {
                //If it's out of bounds
                if (tileY >= listRect.y + listRect.height) {
                    //Get the new tile index number
                    int newIndex = tiles [0].index;
                    //Find the lowest Y position tile in our tileset
                    float yPosition = tiles [0].container.rect.y;
                    foreach (var t in tiles) {
                        //Find the tile with the lowest Y position
                        if (t.container.rect.y < yPosition)
                            yPosition = t.container.rect.y;
                        if (t.index < newIndex)
                            newIndex = t.index;
                    }
                    newIndex--;
                    //If we are out of bounds, continue
                    if (newIndex < 0)
                        continue;
                    
                    //Position the tile in the newest position, with respect to the lowest index
                    tile.index = newIndex;
                    tile.container.setY (yPosition - (tileH + vertical));
                    scrollView.areaHeight -= (tileH + vertical);
                    hasChanged = true;
                    tile.onRecycle (backingList [newIndex]);
                }
            }
        }
        // The layout is refreshed only when a tile moved, to avoid a refresh on every scroll
        // frame.
        if (hasChanged) {
            scrollView.refreshRect ();
        }
    }

    /// <summary>
    /// Measures a tile by building a temporary one with an empty BaseEntity, reading its laid-out
    /// size and then removing it from the scroll view. All tiles get this size, so a tile's size
    /// must not depend on its data.
    /// </summary>
    private static Vector2 getDummyTileSize (iGUIScrollView scrollView, ListBoxPrefabTile modelTile) {
        ListBoxPrefabTile temp = (ListBoxPrefabTile)GameObject.Instantiate (modelTile);
        temp.initialize (scrollView, new BaseEntity (), null);
        scrollView.refreshRect ();
        Vector2 tileSize = new Vector2 (temp.container.getAbsoluteRect ().width, temp.container.getAbsoluteRect ().height);
        scrollView.removeElement (temp.container);
        return tileSize;
    }
}
