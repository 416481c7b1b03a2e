using System.Collections;

namespace EB.Sparx
{
    /// <summary>
    /// A message in the player's inbox: {id, title, subject, shortSubject, body, prefab, image,
    /// cta, ctaLabel, ctaButton, ts, exp, read, gift}. The texts are string ids, shown in the
    /// player's language; Prefab names the popup that shows it (Prefab + "Popup"); Gift is a box
    /// of items to claim, null for none. MessageManager makes each message an object of the game's
    /// class named Prefab or Prefab + "Message" where there is one.
    /// </summary>
    public class MessengerMessage
    {
        public string Id { get; private set; }
        public string Title { get; private set; }
        public string Subject { get; private set; }
        public string ShortSubject { get; private set; }
        public string Body { get; private set; }
        public string Prefab { get; private set; }
        public string Image { get; private set; }
        public string CallToAction { get; private set; }
        public string CallToActionLabel { get; private set; }
        public string CallToActionButton { get; private set; }
        public int TimeStamp { get; private set; }
        public int Expiry { get; private set; }
        public bool Read { get; internal set; }
        public PrizeBox Gift { get; private set; }

        public MessengerMessage(Hashtable data)
        {
            Id = Dot.String("id", data, string.Empty);
            Title = Dot.Loc("title", data, string.Empty);
            Subject = Dot.Loc("subject", data, string.Empty);
            ShortSubject = Dot.Loc("shortSubject", data, Subject);
            Body = Dot.Loc("body", data, string.Empty);
            Prefab = Dot.String("prefab", data, string.Empty);
            Image = Dot.String("image", data, string.Empty);
            CallToAction = Dot.String("cta", data, string.Empty);
            CallToActionLabel = Dot.Loc("ctaLabel", data, string.Empty);
            CallToActionButton = Dot.Loc("ctaButton", data, string.Empty);
            TimeStamp = Dot.Integer("ts", data, 0);
            Expiry = Dot.Integer("exp", data, 0);
            Read = Dot.Bool("read", data, false);
            Hashtable gift = Dot.Object("gift", data, null);
            if (gift != null)
            {
                Gift = new PrizeBox(gift);
                Gift.Claimed = Dot.Bool("claimed", gift, false);
            }
        }

        /// <summary>A message the server still holds (not expired).</summary>
        public bool IsValid
        {
            get { return !string.IsNullOrEmpty(Id) && (Expiry == 0 || Expiry > Time.Now); }
        }
    }
}
