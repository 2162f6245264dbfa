// Stand-in for iikoFront's API (Resto.Front.Api), the host that loads the plug-in:
// an operation service holding the host restaurant's menu, loaded from a JSON file of the form
// {"groups": [{"id", "name", "code", "groups": [...], "products": [...]}], "products": [{"id", "name", "code", "isActive"}]}.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;

namespace Resto.Front.Api
{
    public class MenuOperationService : IOperationService
    {
        private readonly List<IProductGroup> _groups = new();
        private readonly List<IProduct> _products = new();

        public MenuOperationService(string menuFile)
        {
            var menu = JsonConvert.DeserializeObject<Menu>(File.ReadAllText(menuFile));
            _products.AddRange(menu.Products);
            menu.Groups.ForEach(group => Add(group, null));
        }

        public IReadOnlyList<IProductGroup> GetProductGroupsByHostRestaurant() => _groups;

        public IReadOnlyList<IProduct> GetProductsByHostRestraunt() => _products;

        private void Add(MenuGroup group, MenuGroup parent)
        {
            group.Parent = parent;
            _groups.Add(group);
            group.Products.ForEach(product => product.Parent = group);
            _products.AddRange(group.Products);
            group.Groups.ForEach(child => Add(child, group));
        }

        private class Menu
        {
            public List<MenuGroup> Groups { get; set; } = new();

            public List<MenuProduct> Products { get; set; } = new();
        }

        private class MenuGroup : Menu, IProductGroup
        {
            public Guid Id { get; set; }

            public string Name { get; set; }

            public string Code { get; set; }

            [JsonIgnore]
            public MenuGroup Parent { get; set; }

            public IProductGroup TryGetParent() => Parent;

            public IReadOnlyList<IProduct> TryGetChildProducts() => Products;

            public IReadOnlyList<IProductGroup> TryGetChildGroups() => Groups;
        }

        private class MenuProduct : IProduct
        {
            public Guid Id { get; set; }

            public string Name { get; set; }

            public string Code { get; set; }

            public bool IsActive { get; set; } = true;

            [JsonIgnore]
            public MenuGroup Parent { get; set; }

            public IProductGroup TryGetParent() => Parent;
        }
    }
}
