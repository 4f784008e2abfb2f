/*
 * Wraps the EmotionTypes enum in a class; Scared, value 0, is its only member and so also the
 * default.
 */
namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// Facial emotions a character's face can show (CharacterAnimator.SetFaceEmotion).
    /// </summary>
    public class FaceEmotion
    {
        public enum EmotionTypes
        {
            Scared
        }
    }
}
