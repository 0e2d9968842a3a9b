/*
 * A window whose cancel button calls the onCancel callback, if one is set.
 */
using System;
using UnityEngine;

namespace rpg.ui {
public class ConnectingWindow : Window {
    public Action onCancel;
        
    public void UI_Cancel() {
        if (onCancel != null) {
            onCancel();
        }
    }
} // class ConnectingWindow

} // namespace rpg.ui
