// Stand-in for the SailPlay API, the loyalty service that the clients in src/Clients.SailPlay call and that can't be had here.
// Every endpoint the clients call, working on an in-memory store seeded from seed.json (shared/sailplay-api.md).
// Settings: --urls, --DepartmentId, --DepartmentKey, --PinCode, and for https --CertFile, where the PEM of the
// self-signed localhost certificate made at start is written (a client trusts it through SSL_CERT_FILE).
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;

SailPlayServer.Build(args).Run();

public sealed record BasketItem(string Name, string? ParentSku);

public sealed record Position(string sku, decimal price, decimal quantity);

public sealed record Purchase(string Id, string OrderNum, string? UserId, decimal Price, decimal Points, Dictionary<string, Position> Cart, DateTimeOffset Date);

public sealed class User
{
    public required string Id { get; set; }
    public string? Phone { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? MiddleName { get; set; }
    public string? BirthDate { get; set; }
    public int Sex { get; set; }
    public string? Email { get; set; }
    public List<string> Tags { get; } = [];
    public Dictionary<string, string> Vars { get; } = [];
}

/// <summary>Everything the stand-in knows: the seed and what the calls have stored.</summary>
public sealed class SailPlayStore
{
    public required JsonObject Seed { get; init; }
    public HashSet<string> Tokens { get; } = [];
    public Dictionary<string, User> Users { get; } = [];
    public List<Purchase> Purchases { get; } = [];
    public List<(string Alias, string ValueType)> PurchaseAttributes { get; } = [];
    public Dictionary<string, string> SmsCodes { get; } = [];
    public Dictionary<string, BasketItem> Categories { get; } = [];
    public Dictionary<string, BasketItem> Products { get; } = [];
    public int LastId { get; set; }
}

public sealed class SailPlayException(string message) : Exception(message);

public static class SailPlayServer
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var config = builder.Configuration;
        if (config["CertFile"] is { } certFile)
        {
            var certificate = MakeCertificate();
            File.WriteAllText(certFile, certificate.ExportCertificatePem());
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = certificate));
        }

        var store = new SailPlayStore
        {
            Seed = JsonNode.Parse(File.ReadAllText(config["Seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json")))!.AsObject()
        };
        builder.Services.AddSingleton(store);
        var app = builder.Build();
        string departmentId = config["DepartmentId"] ?? "", departmentKey = config["DepartmentKey"] ?? "", pinCode = config["PinCode"] ?? "";
        var rate = (decimal)store.Seed["points_rate"]!;
        var ok = new { status = "ok" };

        void Map(string path, Func<Dictionary<string, string>, object> handle) =>
            app.MapMethods("/api/" + path, ["GET", "POST"], async (HttpRequest request) =>
            {
                var parameters = request.Query.ToDictionary(pair => pair.Key, pair => pair.Value.ToString());
                if (request.Method == "POST")
                {
                    var body = await new StreamReader(request.Body).ReadToEndAsync();
                    foreach (var pair in QueryHelpers.ParseQuery(body))
                        parameters.TryAdd(pair.Key, pair.Value[0]!);
                }

                lock (store)
                {
                    try
                    {
                        if (path != "v2/login/" && (parameters.GetValueOrDefault("store_department_id") != departmentId ||
                                                    !store.Tokens.Contains(parameters.GetValueOrDefault("token") ?? "")))
                            throw new SailPlayException("Wrong store_department_id or token");
                        return Results.Json(handle(parameters));
                    }
                    catch (Exception e) when (e is SailPlayException or JsonException or FormatException)
                    {
                        return Results.Json(new { status = "error", message = e.Message });
                    }
                }
            });

        string Need(Dictionary<string, string> p, string name) =>
            p.TryGetValue(name, out var value) && value != "" ? value : throw new SailPlayException($"Parameter {name} is required");
        string NewId() => (++store.LastId).ToString();
        User? Lookup(Dictionary<string, string> p, string prefix = "") =>
            p.TryGetValue(prefix + "user_id", out var id) ? store.Users.GetValueOrDefault(id)
            : p.TryGetValue(prefix + "user_phone", out var phone) ? store.Users.Values.FirstOrDefault(user => user.Phone == phone)
            : null;
        User? FindUser(Dictionary<string, string> p, string prefix = "") =>
            p.ContainsKey(prefix + "user_id") || p.ContainsKey(prefix + "user_phone") ? Lookup(p, prefix) ?? throw new SailPlayException("User not found") : null;
        User NeedUser(Dictionary<string, string> p, string prefix = "") => FindUser(p, prefix) ?? throw new SailPlayException("User is not given");
        IEnumerable<Purchase> PurchasesOf(User user) => store.Purchases.Where(purchase => purchase.UserId == user.Id);
        object UserAnswer(User user, bool info = false, bool history = false)
        {
            var earned = PurchasesOf(user).Sum(purchase => purchase.Points);
            return new
            {
                status = "ok", id = user.Id, phone = user.Phone, first_name = user.FirstName, last_name = user.LastName, middle_name = user.MiddleName,
                birth_date = user.BirthDate, sex = user.Sex, email = user.Email,
                points = info ? new { confirmed = earned, unconfirmed = 0, spent = 0, spent_extra = 0, total = earned } : null,
                history = history ? PurchasesOf(user).Select(purchase => new { action = "purchase", action_date = purchase.Date, points_delta = purchase.Points, name = purchase.OrderNum }) : null
            };
        }
        void AddVars(User user, string json)
        {
            foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, string>>(json)!)
                user.Vars[pair.Key] = pair.Value;
        }
        void Update(User user, Dictionary<string, string> p)
        {
            user.Phone = p.GetValueOrDefault("phone") ?? user.Phone;
            user.FirstName = p.GetValueOrDefault("firstname") ?? user.FirstName;
            user.LastName = p.GetValueOrDefault("lastname") ?? user.LastName;
            user.BirthDate = p.GetValueOrDefault("birth_date") ?? user.BirthDate;
            user.Email = p.GetValueOrDefault("email") ?? user.Email;
            user.Sex = p.TryGetValue("sex", out var sex) ? int.Parse(sex) : user.Sex;
            if (p.TryGetValue("custom_vars", out var vars))
                AddVars(user, vars);
        }
        object TagsAnswer(IEnumerable<string> tags) => new { status = "ok", tags = tags.Select(tag => new { name = tag }) };
        List<string> SplitTags(Dictionary<string, string> p) => Need(p, "tags").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).ToList();
        decimal Points(decimal price) => Math.Floor(price * rate);
        (Dictionary<string, Position> Cart, decimal Price, decimal Points) PriceCart(Dictionary<string, string> p)
        {
            var cart = JsonSerializer.Deserialize<Dictionary<string, Position>>(Need(p, "cart"))!;
            var price = cart.Values.Sum(position => position.price);
            return (cart, price, Points(price));
        }
        object PromocodesAnswer(IEnumerable<JsonNode?> promocodes) => new { status = "ok", promocodes };
        IEnumerable<JsonNode?> Seeded(string name) => store.Seed[name]!.AsArray();

        Map("v2/login/", p =>
        {
            if (p.GetValueOrDefault("store_department_id") != departmentId || p.GetValueOrDefault("store_department_key") != departmentKey ||
                p.GetValueOrDefault("pin_code") != pinCode)
                throw new SailPlayException("Wrong store_department_id, store_department_key or pin_code");
            var token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(20));
            store.Tokens.Add(token);
            return new { status = "ok", token };
        });

        Map("v2/users/add/", p =>
        {
            var user = Lookup(p);
            if (user != null && p.GetValueOrDefault("exists_update") is not ("1" or "true"))
                throw new SailPlayException("User already exists");
            if (user == null)
            {
                user = new User { Id = p.GetValueOrDefault("user_id") ?? NewId(), Phone = p.GetValueOrDefault("user_phone") };
                if (user.Phone == null && !p.ContainsKey("user_id"))
                    throw new SailPlayException("User is not given");
                store.Users[user.Id] = user;
            }

            Update(user, p);
            return UserAnswer(user);
        });
        Map("v2/users/info/", p => UserAnswer(NeedUser(p), true, p.GetValueOrDefault("history") is "1" or "true"));
        Map("v2/users/update/", p =>
        {
            var user = NeedUser(p);
            Update(user, p);
            return UserAnswer(user);
        });
        Map("v2/users/merge/", p =>
        {
            User from = NeedUser(p, "from_"), to = NeedUser(p, "to_");
            for (var i = 0; i < store.Purchases.Count; i++)
                if (store.Purchases[i].UserId == from.Id)
                    store.Purchases[i] = store.Purchases[i] with { UserId = to.Id };
            to.Tags.AddRange(from.Tags.Except(to.Tags));
            store.Users.Remove(from.Id);
            return UserAnswer(to, true);
        });

        Map("v2/users/tags/add/", p =>
        {
            var user = NeedUser(p);
            if (p.TryGetValue("params", out var json) && (string?)JsonNode.Parse(json)!["store_department_id"] != departmentId)
                throw new SailPlayException("params name another store_department_id");
            user.Tags.AddRange(SplitTags(p).Except(user.Tags));
            return TagsAnswer(user.Tags);
        });
        Map("v2/users/tags/delete/", p =>
        {
            var user = NeedUser(p);
            user.Tags.RemoveAll(SplitTags(p).Contains);
            return TagsAnswer(user.Tags);
        });
        Map("v2/users/tags/list/", p =>
        {
            var tags = NeedUser(p).Tags;
            return TagsAnswer(p.TryGetValue("tags", out var wanted) ? tags.Intersect(JsonSerializer.Deserialize<List<string>>(wanted)!) : tags);
        });
        Map("v2/tags/tree/flat-categories-list/", p => new
        {
            status = "ok", categories = Seeded("categories").Select(category => new { id = category!["id"], name = category["name"], is_category = true })
        });
        Map("v2/tags/tree/flat-list/", p =>
        {
            var parentId = Need(p, "parent_id");
            var category = Seeded("categories").FirstOrDefault(item => (string?)item!["id"] == parentId) ?? throw new SailPlayException("Category not found");
            int page = int.Parse(p.GetValueOrDefault("page") ?? "1"), perPage = int.Parse(p.GetValueOrDefault("per_page") ?? "20");
            return new
            {
                status = "ok",
                tags = category["tags"]!.AsArray().Skip((page - 1) * perPage).Take(perPage)
                    .Select(tag => new { id = tag!["id"], name = tag["name"], parent_id = parentId, is_category = false })
            };
        });
        Map("v2/users/custom-vars/add/", p =>
        {
            AddVars(NeedUser(p), Need(p, "vars"));
            return ok;
        });
        Map("v2/users/custom-vars/delete/", p => NeedUser(p).Vars.Remove(Need(p, "name")) ? ok : throw new SailPlayException("Custom var not found"));
        Map("v2/users/attributes/get-values-by-user/", p => new { status = "ok", attributes = NeedUser(p).Vars });

        Map("v2/marketing-actions/list/", p => new
        {
            status = "ok", actions = Seeded("actions").Select(action => new { id = action!["id"], name = action["name"] })
        });
        Map("v2/marketing-actions/balance/", p =>
        {
            var used = PurchasesOf(NeedUser(p)).Count();
            return new
            {
                status = "ok",
                actions = Seeded("actions").Select(action => new { id = action!["id"], name = action["name"], balance = Math.Max(0, (int)action["limit"]! - used) })
            };
        });
        Map("v2/marketing-actions/calc/light/", p =>
        {
            FindUser(p);
            var (cart, price, points) = PriceCart(p);
            return new
            {
                status = "ok", price, points,
                cart = cart.ToDictionary(pair => pair.Key, pair => new
                {
                    pair.Value.sku, pair.Value.price, pair.Value.quantity, new_price = pair.Value.price, points = Points(pair.Value.price)
                })
            };
        });

        Map("v2/purchases/new/", p =>
        {
            var orderNum = Need(p, "order_num");
            if (store.Purchases.Any(item => item.OrderNum == orderNum))
                throw new SailPlayException($"Purchase with order_num {orderNum} already exists");
            var user = FindUser(p);
            var (cart, price, points) = PriceCart(p);
            var purchase = new Purchase(NewId(), orderNum, user?.Id, price, user == null ? 0 : points, cart, DateTimeOffset.Now);
            store.Purchases.Add(purchase);
            return new { status = "ok", id = purchase.Id, order_num = orderNum, price, points_delta = purchase.Points, cart };
        });
        Map("v1/purchases/delete/", p =>
        {
            var orderNum = Need(p, "order_num");
            var purchase = store.Purchases.FirstOrDefault(item => item.OrderNum == orderNum) ?? throw new SailPlayException("Purchase not found");
            store.Purchases.Remove(purchase);
            return new { status = "ok", id = purchase.Id, order_num = orderNum, points_delta = -purchase.Points };
        });
        Map("v2/purchases/purchase-attributes/list/", p => new
        {
            status = "ok", attributes = store.PurchaseAttributes.Select(attribute => new { alias = attribute.Alias, value_type = attribute.ValueType })
        });
        Map("v2/purchases/purchase-attributes/add/", p =>
        {
            var alias = Need(p, "alias");
            if (store.PurchaseAttributes.Any(attribute => attribute.Alias == alias))
                throw new SailPlayException($"Attribute {alias} already exists");
            store.PurchaseAttributes.Add((alias, Need(p, "value_type")));
            return new { status = "ok", attribute = new { alias, value_type = p["value_type"] } };
        });

        Map("v2/sender/messages/send/sms-code/", p =>
        {
            var phone = Need(p, "phone");
            Need(p, "text");
            store.SmsCodes[phone] = RandomNumberGenerator.GetInt32(10000).ToString("D4");
            return new { status = "ok", phone };
        });

        Map("v2/promocodes/info/", p =>
        {
            var number = Need(p, "number");
            return PromocodesAnswer([Seeded("promocodes").FirstOrDefault(code => (string?)code!["number"] == number) ?? throw new SailPlayException("Promocode not found")]);
        });
        Map("v2/promocodes/search/", p =>
        {
            FindUser(p);
            var number = Need(p, "number");
            var found = Seeded("promocodes").Where(code => ((string)code!["number"]!).Contains(number, StringComparison.OrdinalIgnoreCase)).ToList();
            return found.Count > 0 ? PromocodesAnswer(found) : throw new SailPlayException("Promocode not found");
        });
        Map("v2/promocodes/list-for-user/", p =>
        {
            NeedUser(p);
            var number = p.GetValueOrDefault("number") ?? "";
            return PromocodesAnswer(Seeded("promocodes").Where(code => (bool)code!["is_active"]! && ((string)code["number"]!).Contains(number, StringComparison.OrdinalIgnoreCase)));
        });

        Map("v2/partners/departments/list/", p => new
        {
            status = "ok",
            departments = new[] { new { id = departmentId, key = departmentKey, name = store.Seed["department"]!["name"], attributes = store.Seed["department"]!["attributes"] } }
        });
        Map("v2/basket/categories/add/", p =>
        {
            var parentSku = p.GetValueOrDefault("parent_sku");
            if (parentSku != null && !store.Categories.ContainsKey(parentSku))
                throw new SailPlayException($"Category with sku {parentSku} not found");
            store.Categories[Need(p, "sku")] = new BasketItem(Need(p, "name"), parentSku);
            return ok;
        });
        void SaveProduct(Dictionary<string, string> p, bool exists)
        {
            var sku = Need(p, "sku");
            if (store.Products.ContainsKey(sku) != exists)
                throw new SailPlayException(exists ? $"Product with sku {sku} not found" : $"Product with sku {sku} already exist");
            var categorySku = p.GetValueOrDefault("category_sku");
            if (categorySku != null && !store.Categories.ContainsKey(categorySku))
                throw new SailPlayException($"Category with sku {categorySku} not found");
            store.Products[sku] = new BasketItem(Need(p, "name"), categorySku);
        }
        Map("v2/basket/products/add/", p =>
        {
            SaveProduct(p, false);
            return ok;
        });
        Map("v2/basket/products/edit/", p =>
        {
            SaveProduct(p, true);
            return ok;
        });

        return app;
    }

    private static X509Certificate2 MakeCertificate()
    {
        var request = new CertificateRequest("CN=localhost", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
        return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
    }
}
