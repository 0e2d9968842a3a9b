/*
 * Holds integer coin, wood and stone fields on a Unity component.
 */
using UnityEngine;

public class MoneyInspector : MonoBehaviour
{
    public int _Coins;
    public int _Wood;
    public int _Stone;
}
