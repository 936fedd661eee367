/*
 * Describes a playable map and, when its waypoint resource exists, builds a navigation graph of
 * Node objects from it. The key constructor parses the XML in two passes: first every waypoint
 * with its position and flags, then the edges, so a child may point to a node listed later.
 * Selector text and icon are derived from Key. IsValidGameType gates game types on the map's solo
 * and team flags.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.Globalization;
using UniLinq;

namespace DalriVex.FlatArmy
{
	/// <summary>
	/// A waypoint in the graph. Edges hold direct references to neighbour nodes, one way, as listed
	/// under this node in the XML.
	/// </summary>
	public class Node
	{
		public Node(int id)
		{
			this.Edges = new List<Node> ();
			this.Id = id;
		}

		public int Id { get; private set; }
		public Vector2 Position { get; set; }
		public bool IsRespawnPoint{ get; set; }
		public List<Node> Edges { get; set; }
		public bool isGround { get; set; }
		public bool isBonus { get; set; }

		public override string ToString ()
		{
			return string.Format ("[Node: Id={0}, Position={1}]", Id, Position);
		}
	}

	public class Map : ISelectorItem
    {
		public Map() 
		{ 
			MinLevel = 0;
		}

        public Map(string key, int id)
		{
			Key = key;
			Id = id;

			// MAP_WAYPOINTS
			var xml = new XmlDocument();
			
			var waypoints = Resources.Load("Waypoints/" + Key, typeof(TextAsset)) as TextAsset;
			// Without a waypoint resource, WayPoints stays null rather than empty.
			if (waypoints == null)
				return;

			xml.LoadXml(waypoints.text);

			WayPoints = new List<Node>();
			
			foreach (XmlNode wayPoint in xml["root"])
			{
				var point = new Node(int.Parse(wayPoint.Attributes["id"].Value));
				// Coordinates are parsed with the invariant culture, so a dot decimal separator
				// works on any device locale.
				point.Position = new Vector2(
					float.Parse(wayPoint.Attributes["x"].Value, CultureInfo.InvariantCulture), 
					float.Parse(wayPoint.Attributes["y"].Value, CultureInfo.InvariantCulture));
				point.isGround = wayPoint.GetAttrBool ("ground");
				point.IsRespawnPoint = wayPoint.GetAttrBool ("respawn", false);
				point.isBonus = wayPoint.GetAttrBool ("bonus", false);


				WayPoints.Add(point);
			}
			
			foreach (XmlNode wayPoint in xml["root"])
			{
				XmlNode node = wayPoint;
				// The node is found again by id, so with duplicate ids the first node receives the
				// edges of both entries.
				Node point = WayPoints.FirstOrDefault(n => n.Id == Int32.Parse (node.Attributes ["id"].Value));
				
				foreach (XmlNode xmlNode in node.ChildNodes)
				{
					var edgeId = int.Parse(xmlNode.InnerText);
					
					Node edge = WayPoints.FirstOrDefault(n => n.Id == edgeId);
					
					// Edge ids with no matching waypoint are skipped silently.
					if (edge != null)
					{
						point.Edges.Add(edge);
					}
				}
			}
		}
                        
        
        public bool Disabled { get; set; }

		public int Id { get; set; }

        public string Key { get; set; }

		public int MinLevel { get; set; }

		public bool TeamEligible { get; set; }

		public bool SoloEligible { get; set; }

		public string SelectorKey {
			get {
				return Key;
			}
		}

		public Sprite SelectorIcon {
			get {
				return Resources.Load<Sprite>("Textures/Maps/" + Key);
			}
		}

		public string DisplayText {
			get {
				return L._("map_" + Key);
			}
		}

		public List<Node> WayPoints { get; private set; }

		public bool IsValidGameType(GameRoom.GameTypeEnum type)
		{
			switch (type)
			{
			case GameRoom.GameTypeEnum.Deathmatch:
			case GameRoom.GameTypeEnum.Collect:
				return SoloEligible;
			case GameRoom.GameTypeEnum.TeamDeathmatch:
			case GameRoom.GameTypeEnum.Conquest:
				return TeamEligible;
			// Any other game type is allowed on every map.
			default:
				return true;
			}
		}
	}

}
