/*
 * Holds a boat's Captain, SubCaption and BrainMan names and its map Position as data-contract
 * members for saving and loading.
 */
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;

namespace SanguoSeason.GameObjects.GameDataExpand
{
    [DataContract]
    public class BoatSea
    {
        [DataMember]
        public string Captain { get; set; }
        [DataMember]
        public string SubCaption { get; set; }
        [DataMember]
        public string BrainMan { get; set; }
        [DataMember]
        public Vector2 Position { get; set; }
    }
}
