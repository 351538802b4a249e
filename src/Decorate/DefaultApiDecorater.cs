/*
 * Pairs any card object with a CardOption that always reports its source as "Api"; the second
 * constructor also fills in the card title.
 */
using System;

namespace Kingdee.K3.Mobile.Live.WebApi.ServicesStub.Decorate
{
    public class DefaultApiDecorater
    {  
        public Object card { get; set; }
        public CardOption option { get; set; }

        /// <summary>
        /// With this constructor option.cardTitle stays null, because CardOption sets no default
        /// title.
        /// </summary>
        public DefaultApiDecorater(Object LiveCard)
        {
            this.card = LiveCard;
            this.option = new CardOption();
        }

        public DefaultApiDecorater(Object LiveCard, String cardTitle)
        {
            this.card = LiveCard;
            this.option = new CardOption();
            this.option.cardTitle = cardTitle;
        }
    }

    public class CardOption
    {
        public String sourceFrom { get { return "Api"; } }

        public String cardTitle { get; set; }

    }
}
