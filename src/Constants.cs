/*
 * Holds shared compile-time constants: two layer numbers, the default server host and port, and
 * two small float values.
 */
using UnityEngine;

public class Constants {
    public const int LAYER_WALL = 20;
    public const int LAYER_IGNORE_ALL = 19;

    public const string DEFAULT_EDS3_HOST = "203.0.113.10";
    public const int DEFAULT_EDS3_PORT = 50006;

    public const float GP_ZERO = 0.0001f;
    public const float UI_ZERO = 0.002f;
}
