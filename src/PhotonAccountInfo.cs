/*
 * Extends AccountInfo with a chat status that callers can set.
 */
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class PhotonAccountInfo : AccountInfo
    {
        public PhotonAccountInfo() {}
		public ChatUserStatusEnum Status { get; set; }
    }
}
