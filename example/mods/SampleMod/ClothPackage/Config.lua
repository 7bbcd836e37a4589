-- Sample costume packages: a whole cloth that hides the face and hair, an ordinary cloth
-- with only its Big image, a cloth that replaces base cloth 2, and two parts
-- that take the ids left after the whole cloth has reserved its Decoration and WhiteHair ids.
return {
    {
        Type = "Cloth", Group = { 1, 2 }, Offset = { 40, 20 }, SpriteSize = { 512, 1024 },
        WholeCloth = true, DisableOthers = true, Charm = 30,
        ClothingAttr = { Name = "Phoenix Robe", Icon = "icon_robe", Desc = "Covers the whole figure." },
        ImagePath = { Big = "robe_big.png", Normal = "robe_normal.png", Small = "robe_small.png" },
    },
    {
        Type = "Cloth", Group = { 1 }, Offset = { 0, 0 }, SpriteSize = { 256, 512 }, Charm = 10,
        ClothingAttr = { Name = "Linen Shirt", Icon = "icon_shirt", Desc = "A plain shirt." },
        ImagePath = { Big = "shirt.png" },
    },
    {
        Type = "Cloth", Group = { 2 }, Offset = { 0, 0 }, SpriteSize = { 256, 512 }, Replace = 2,
        ClothingAttr = { Name = "Old Coat", Icon = "icon_coat", Desc = "Worn over base cloth 2." },
        ImagePath = { Big = "coat.png", Normal = "coat.png", Small = "coat.png" },
    },
    {
        Type = "Decoration", Group = { 1, 2 }, Offset = { 0, 0 }, SpriteSize = { 128, 128 }, Charm = 5,
        ImagePath = { Big = "part.png", Normal = "part.png", Small = "part.png" },
    },
    {
        Type = "WhiteHair", Group = { 1 }, Offset = { 0, 0 }, SpriteSize = { 128, 128 },
        ImagePath = { Big = "part.png", Normal = "part.png", Small = "part.png" },
    },
}
