/*
 * Shared numeric constants and fixed Guid identifiers. The radii and orbit distances are plain
 * doubles with no unit given in code. The Guids are parsed once when the type is first used. They
 * are static fields that are not readonly, so any code can reassign them.
 */
using System;

namespace Galaxy.Common.Utils;

public static class Constants
{
    public const double Radius_Earth = 6371000;
    public const double Radius_Moon = 1737400;
    public const double Radius_Sun = 695508000;

    public const double OrbitDistance_Earth = 149600000;
    public const double OrbitDistance_Moon = 363396;

    /// <summary>
    /// Guid.Parse runs in the type initializer, so a malformed literal here would make every access
    /// to Constants throw.
    /// </summary>
    public static Guid UniverseAdminUser = Guid.Parse("c2255544-ff9e-4df7-a0de-3881735463aa");
    public static Guid UniverseAdminGroup = Guid.Parse("ff883745-1592-4cc6-af8b-df68b6aa62ad");

    /// <summary>
    /// Fixed folder identifiers, one per folder kind, for code that compares folder ids against
    /// known values.
    /// </summary>
    public static Guid FolderAnimation = Guid.Parse("b9be3300-93bb-46f3-af7a-306dd8c501e8");
    public static Guid FolderTrash = Guid.Parse("2b1a837e-32ef-49cc-a643-f812812767ca");
    public static Guid FolderMisc = Guid.Parse("40a83f1e-bc26-468e-b5be-8f26796a4413");
    public static Guid FolderMaterials = Guid.Parse("c6e026e2-5bbe-44dc-9d3a-93b3711cb2da");
    public static Guid FolderTexture = Guid.Parse("6b335aab-7ed1-4785-9852-b1a24805298c");
    public static Guid FolderModels = Guid.Parse("f2f0dad4-3e9c-4f17-bda1-123f24b1fd9d");
    public static Guid FolderText = Guid.Parse("9c5c3437-bb7b-4938-be30-73b23b6b7fb3");
    public static Guid FolderSound = Guid.Parse("44efdc59-ed80-4aab-8dd7-57ed9c2f7ddf");
    public static Guid FolderClothes = Guid.Parse("f7d8b636-90c4-43e6-84f5-7c648a718057");
    public static Guid FolderLandmarks = Guid.Parse("27f08bf4-6ace-4274-a339-0f12d5956962");
    public static Guid FolderReceived = Guid.Parse("ed92e81a-7971-4504-b49c-27d0fce6c8ea");
}
