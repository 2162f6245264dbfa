/*
 * Models responses that list tag categories, the tags inside a category, and promo codes;
 * categories and tags both reuse UserTag.
 */
using System.Collections.Generic;
using Clients.SailPlay.Base;
using Clients.SailPlay.Models;
using Newtonsoft.Json;

namespace Clients.SailPlay.ResponceContent
{
    public class CategoriesResponceContent : BaseSailPlayResponceContent
    {
        [JsonProperty("categories")]
        public List<UserTag> Categories { get; set; }
    }

    public class CategoryTagsResponceContent : BaseSailPlayResponceContent
    {
        [JsonProperty("tags")]
        public List<UserTag> Tags { get; set; }
    }

    public class Promocode
    {
        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("group")]
        public string Group { get; set; }

        /// <summary>
        /// A missing is_active field leaves IsActive false, the bool default.
        /// </summary>
        [JsonProperty("is_active")]
        public bool IsActive { get; set; }
    }

    public class PromocodesResponceContent : BaseSailPlayResponceContent
    {
        [JsonProperty("promocodes")]
        public List<Promocode> Promocodes { get; set; }
    }
}
