/*
 * Holds a label and counter reference for one skill entry, with no behaviour.
 */
using UnityEngine;

public class SkillItemController : MonoBehaviour
{
    public PhraseLabel Label;
    public UILabel Counter;
}
