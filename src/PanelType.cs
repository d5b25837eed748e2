/*
 * Has one member, SDKMainMenu, which is also the default zero value.
 */
using UnityEngine;
public enum PanelType
{
    SDKMainMenu,
}
