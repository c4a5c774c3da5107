// Stand-in for the game's Settings panel component (the panel the main menu's Settings button opens).
using UnityEngine;

public class Settings : MonoBehaviour
{
}
