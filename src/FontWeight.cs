/*
 * Five font weight levels, ordered from Thin (0) to Bold (4).
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public enum FontWeight
{
    Thin, Light, Regular, Medium, Bold
}
