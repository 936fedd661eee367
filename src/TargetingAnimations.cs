using System.Collections.Generic;

namespace DalriVex.FlatArmy
{
    // Names of the three aiming animations (up, front, down) that are blended by the aim angle.
    public class TargetingAnimations
    {
        public string Up;
        public string Front;
        public string Down;

        public List<string> GetValues()
        {
            return new List<string> { Up, Front, Down };
        }
    }
}
