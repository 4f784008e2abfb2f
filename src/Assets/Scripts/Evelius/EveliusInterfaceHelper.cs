/*
 * Passes the honk and transform notifications it receives through its two interfaces straight on
 * to the linked EveliusController, so another object can receive them for it.
 */
namespace LuckyTower.Evelius
{
    using CharacterSystem;
    using UnityEngine;

    public class EveliusInterfaceHelper : MonoBehaviour, ITransformReaction, IHonkHandler
    {
        #region Serialized Fields

        [SerializeField]
        private EveliusController m_evelius;

        #endregion

        #region Functions

        public void HonkReaction(Vector3 pos)
        {
            m_evelius.HonkReaction(pos);
        }

        public void TransformReaction(TransformTo character)
        {
            m_evelius.TransformReaction(character);
        }

        #endregion
    }
}
