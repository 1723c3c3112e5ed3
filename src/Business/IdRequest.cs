namespace ZalveLix.Business;

/// <summary>A small request body: {"id":..,"v1":..,"v2":..,"v3":..}.</summary>
public record IdRequest<T1, T2, T3, T4>(T1 id, T2 v1, T3 v2, T4 v3);
