/*
 * Groups a lifeline's button, its image and its default, chosen and used sprites.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Questions
{
    [System.Serializable]
    public class LifelineButton
    {
        public Button button;
        public Image buttonImage;
        public Sprite defaultSprite;
        public Sprite chooseSprite;
        public Sprite usedSprite;
    }
}
