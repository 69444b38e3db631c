using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.MobileMaui;

namespace Albelio.Solrimex.Mobile.Repositories
{
    /// <summary>
    /// Repositorio para acceso a los datos de la cola de vehiculos para descargar.
    /// </summary>
    public class TransitQueueRepository
    {
        /// <summary>
        /// Añade un nuevo registro de vehiculo a la cola para descargar.
        /// </summary>
        /// <param name="transit">Vehiculo a añadir</param>
        public static void Add(TransitDownloadqueue transit)
        {
            // InsertOrReplace: an entry whose primary key already exists replaces the stored one
            // instead of adding a second row.
            App.Database.Connection.InsertOrReplace(transit);
        }

        /// <summary>
        /// Busca todos los registro sde la cola de vehiculos para descargar.
        /// </summary>
        /// <returns>Listado de registros</returns>
        public static List<TransitDownloadqueue> All()
        {
            return App.Database.Connection.Table<TransitDownloadqueue>().ToList();
        }

        /// <summary>
        /// Actualiza el estado de un vehiculo en función de su código.
        /// </summary>
        /// <param name="code">Código del vehículo</param>
        /// <param name="state">Nuevo estado del vehiculo</param>
        public static void UpdateState(string code, QueueStatus state)
        {
            // Changes every queue row with this TransitCode. No row is added when none matches.
            App.Database.Connection.Execute("UPDATE TransitDownloadqueue set QueueStatus = ? WHERE TransitCode = ?", state, code);
        }

        /// <summary>
        /// Elimina de la cola el vehiculo en función de su código.
        /// </summary>
        /// <param name="code">Código del vehiculo a eliminar</param>
        public static void Remove(string code)
        {
            // With LIKE, SQLite compares ASCII letters case-insensitively, and any % or _ inside
            // code acts as a wildcard.
            App.Database.Connection.Execute("DELETE FROM TransitDownloadqueue WHERE TransitCode LIKE ?", code);
        }
    }
}
