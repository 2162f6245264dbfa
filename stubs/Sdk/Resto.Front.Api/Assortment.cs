// Stand-in for iikoFront's API (Resto.Front.Api), the host that loads the plug-in:
// the assortment members the plug-in reads.
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProductGroup
    {
        Guid Id { get; }

        string Name { get; }

        /// <summary>Code of the group in the menu.</summary>
        string Code { get; }

        IProductGroup TryGetParent();

        IReadOnlyList<IProduct> TryGetChildProducts();

        IReadOnlyList<IProductGroup> TryGetChildGroups();
    }

    public interface IProduct
    {
        Guid Id { get; }

        string Name { get; }

        /// <summary>Code of the product in the menu.</summary>
        string Code { get; }

        bool IsActive { get; }

        IProductGroup TryGetParent();
    }
}

namespace Resto.Front.Api
{
    using Resto.Front.Api.Data.Assortment;

    public interface IOperationService
    {
        IReadOnlyList<IProductGroup> GetProductGroupsByHostRestaurant();

        IReadOnlyList<IProduct> GetProductsByHostRestraunt();
    }
}
