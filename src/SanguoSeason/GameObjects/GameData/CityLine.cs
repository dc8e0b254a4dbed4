/*
 * Describes travel routes between cities for serialization. Vector2X is one route point with three
 * directions, and TravelLine names a route as a comma-separated city list. CityLine holds the
 * points of one leg between two cities, along with a bounding box computed from them. Reverse
 * turns a leg around in place, which is why TravelLineManager clones a shared leg before reversing
 * it.
 */
using Microsoft.Xna.Framework;
using System.Linq;
using System.Runtime.Serialization; 
namespace SanguoSeason.GameObjects.GameData
{
    [DataContract]
    public struct Vector2X
    {
        [DataMember]
        public Vector2 Vector2;
        [DataMember]
        public Direction Direction;
        [DataMember]
        public Direction Direction2;
        [DataMember]
        public Direction Direction3;
        public Vector2X(float x, float y, Direction d, Direction d2, Direction d3)
        {
            Vector2 = new Vector2() { X = x, Y = y };
            Direction = d;
            Direction2 = d2;
            Direction3 = d3;
        }

        public static bool operator !=(Vector2X value1, Vector2X value2)
        {
            return !(value1 == value2);
        }

        /// <summary>
        /// Two points are equal when their positions match. The three directions are ignored, so
        /// points that differ only in direction compare equal.
        /// </summary>
        public static bool operator ==(Vector2X value1, Vector2X value2)
        {
            return (value1.Vector2 == value2.Vector2);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Uses ValueType's default field-wise comparison, so unlike == it also compares the
        /// directions.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
    } 
    
    [DataContract]
    public class TravelLine
    {
        [DataMember]
        public string Name;
        /// <summary>
        /// Comma-separated city names, split by TravelLineManager.GetTravelCityLineList; in
        /// BoatSeaIsland mode each name gets a suffix before lookup.
        /// </summary>
        [DataMember]
        public string Cities;
        /// <summary>
        /// boat or border
        /// </summary>
        [DataMember]
        public TravelMode TravelMode;
        [DataMember]
        public TravelChapter TravelChapter;
    }
    [DataContract]
    public class CityLine : object
    {
        ///<summary>
        ///City1
        ///</summary>
        [DataMember]
        public string City1 { get; set; }

        ///<summary>
        ///City2
        ///</summary>
        [DataMember]
        public string City2 { get; set; }
         
        /// <summary>
        /// 距离
        /// </summary>
        [DataMember]
        public int Distance { get; set; }

        /// <summary>
        /// boat or border
        /// </summary>
        [DataMember]
        public TravelMode TravelMode { get; set; }

        /// <summary>
        /// TravelChapter: None/Common/SouthChina
        /// </summary>
        [DataMember]
        public TravelChapter TravelChapter { get; set; }

        ///<summary>
        ///坐标列表
        ///</summary>
        [DataMember]
        public Vector2X[] Positions { get; set; }

        /// <summary>
        /// Bounding box of Positions, stored with the data and recomputed by Compute. The
        /// parameterless constructor leaves it as serialized or zero.
        /// </summary>
        [DataMember]
        public float MinX { get; set; }
        [DataMember]
        public float MaxX { get; set; }
        [DataMember]
        public float MinY { get; set; }
        [DataMember]
        public float MaxY { get; set; }
        public CityLine()
        {

        }
        public CityLine(string city1, string city2, int distance, Vector2X[] positions, TravelMode travelMode)
        {
            this.City1 = city1;
            this.City2 = city2;
            this.Distance = distance;
            this.Positions = positions;
            this.TravelMode = travelMode;
            // The box is derived at once, so positions must hold at least one point:
            // Enumerable.Min and Max throw InvalidOperationException on an empty sequence.
            Compute();
        }

        public void Compute()
        {
            MinX = Positions.Min(po => po.Vector2.X);
            MinY = Positions.Min(po => po.Vector2.Y);
            MaxX = Positions.Max(po => po.Vector2.X);
            MaxY = Positions.Max(po => po.Vector2.Y);
        }

        /// <summary>
        /// Bounds are inclusive. With points (0,0) and (10,5) the box is X 0 to 10 and Y 0 to 5, so
        /// (10,5) is inside and (11,0) is not.
        /// </summary>
        public bool InsideArea(Vector2 vec)
        {
            return MinY <= vec.Y && vec.Y <= MaxY && MinX <= vec.X && vec.X <= MaxX;
        }

        /// <summary>
        /// Swaps the endpoints and rebuilds Positions in reverse order into a new array. Because
        /// Vector2X is a struct, each edited point is a copy and the old array is untouched. The
        /// bounding box stays valid because the same points remain.
        /// </summary>
        public void Reverse()
        {
            string temp = City1;
            City1 = City2;
            City2 = temp;
            var positions = new System.Collections.Generic.List<Vector2X>();
            for (int i = 0; i < Positions.Length; i++)
            {
                var pos = Positions[i];
                // Only the first direction is flipped; Direction2 and Direction3 keep their
                // values.
                pos.Direction = ReverseDirection(pos.Direction);
                positions.Add(pos);
            }
            positions.Reverse();
            Positions = positions.ToArray();
        }

        /// <summary>
        /// Maps each of the eight compass directions to its opposite, such as Up to Down and
        /// RightUp to LeftDown. Any other value is returned unchanged.
        /// </summary>
        public static Direction ReverseDirection(Direction direction)
        {
            switch (direction)
            {
                case Direction.Up:
                    return Direction.Down;
                case Direction.RightUp:
                    return Direction.LeftDown;
                case Direction.Right:
                    return Direction.Left;
                case Direction.RightDown:
                    return Direction.LeftUp;
                case Direction.Down:
                    return Direction.Up;
                case Direction.LeftDown:
                    return Direction.RightUp;
                case Direction.Left:
                    return Direction.Right;
                case Direction.LeftUp:
                    return Direction.RightDown;
                default:
                    return direction;
            }
        }

        /// <summary>
        /// Legs match on their unordered endpoint pair, so A→B equals B→A. Distance, mode, chapter
        /// and points are not compared.
        /// </summary>
        public bool Equals(CityLine cl)
        {
            if (this == null || cl == null) return false;
            return (this.City1 == cl.City1 && this.City2 == cl.City2) || (this.City1 == cl.City2 && this.City2 == cl.City1);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as CityLine);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Shares the Positions array reference, but Reverse replaces the array rather than editing
        /// it, so the original stays intact. TravelChapter is copied as well.
        /// </summary>
        public CityLine Clone()
        {
            // The constructor recomputes the bounding box from the shared points.
            return new CityLine(City1, City2, Distance, Positions, TravelMode) { TravelChapter = this.TravelChapter };
        }
    }
}
