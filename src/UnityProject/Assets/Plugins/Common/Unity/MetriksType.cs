namespace Assets.Plugins.Common {
    /// <summary>
    /// Метрики, которые игра отправляет через UnityApi.AddMetricWithId под своими номерами.
    /// Номер метрики уровня VIP в найденных файлах не встречается.
    /// </summary>
    public enum MetriksType {
        VipLevel,
    }
}
