using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace DalriVex.Center.Client.Response
{
    /// <summary>
    /// The promo server's answer to a check: &lt;response&gt;&lt;offers&gt;&lt;offer .../&gt;&lt;/offers&gt;&lt;rewards&gt;&lt;reward amount=".."/&gt;&lt;/rewards&gt;&lt;/response&gt;.
    /// </summary>
    public class CheckResponse
    {
        public CheckResponse(XDocument document)
        {
            Offers = document.Root.Elements("offers").Elements("offer").Select(o => new Offer(o)).ToList();
            Rewards = document.Root.Elements("rewards").Elements("reward").Select(o => new Reward(o)).ToList();
        }

        public IEnumerable<Offer> Offers { get; private set; }
        public IEnumerable<Reward> Rewards { get; private set; }
    }

    /// <summary>
    /// The answer to start adds this application's own reward: &lt;my_reward amount=".." icon="/path"/&gt;.
    /// </summary>
    public class StartResponse : CheckResponse
    {
        public StartResponse(XDocument document) : base(document)
        {
            var my = document.Root.Element("my_reward");
            MyRewardAmount = my == null ? 0 : (int?)my.Attribute("amount") ?? 0;
            MyRewardIconUrl = my == null ? null : (string)my.Attribute("icon");
        }

        public int MyRewardAmount { get; private set; }
        public string MyRewardIconUrl { get; private set; }
    }

    /// <summary>
    /// A campaign banner; ready once both images are loaded. Close rects are "x y width height"
    /// in image pixels.
    /// </summary>
    public class Offer
    {
        public long id;
        public bool test;
        public string applicationLink, landscapeImageUrl, portraitImageUrl;
        public Rect landscapeCloseButtonCoordsRect, portraitCloseButtonCoordsRect;
        public Sprite landscapeImage, portraitImage;

        public Offer(XElement node)
        {
            id = (long)node.Attribute("id");
            test = (bool?)node.Attribute("test") ?? false;
            applicationLink = (string)node.Attribute("link");
            landscapeImageUrl = (string)node.Attribute("landscape_image");
            portraitImageUrl = (string)node.Attribute("portrait_image");
            landscapeCloseButtonCoordsRect = ParseRect((string)node.Attribute("landscape_close"));
            portraitCloseButtonCoordsRect = ParseRect((string)node.Attribute("portrait_close"));
        }

        public bool IsReady
        {
            get { return landscapeImage != null && portraitImage != null; }
        }

        private static Rect ParseRect(string text)
        {
            var v = (text ?? "0 0 0 0").Split(' ').Select(o => float.Parse(o, CultureInfo.InvariantCulture)).ToArray();
            return new Rect(v[0], v[1], v[2], v[3]);
        }
    }

    /// <summary>
    /// A reward the user earned through another application's promo.
    /// </summary>
    public class Reward
    {
        public Reward(XElement node)
        {
            Amount = (int?)node.Attribute("amount") ?? 0;
        }

        public int Amount { get; private set; }
    }
}
