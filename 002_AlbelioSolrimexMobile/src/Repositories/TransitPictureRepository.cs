using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.MobileMaui;
namespace Albelio.Solrimex.Mobile.Repositories
{
    /// <summary>
    /// Repositorio para acceso a los datos de imagenes de los vehiculos.
    /// </summary>
    public class TransitPictureRepository
    {
        /// <summary>
        /// Busca todas la imagenes de un vehiculos en función de su clave.
        /// </summary>
        /// <param name="code">Código del vehículo</param>
        /// <returns></returns>
        public static List<TransitPicture> FindDefByTransit(string code)
        {
            // Filters by the vehicle code in Transit. FindInputByGuid filters by GuidReference
            // instead, so pictures of a local entry are found through its guid.
            return App.Database.Connection.Query<TransitPicture>("SELECT * FROM TransitPicture WHERE Transit = ?", code).ToList();
        }

        /// <summary>
        /// Busca todas las imagenes de un vehículo en función de su clave.
        /// </summary>
        /// <param name="guid">Unique identifier</param>
        /// <returns></returns>
        public static List<TransitPicture> FindInputByGuid(string guid)
        {
            return App.Database.Connection.Query<TransitPicture>("SELECT * FROM TransitPicture WHERE GuidReference = ?", guid).ToList();
        }

        /// <summary>
        /// Añade una nueva imagen de un vehículo.
        /// </summary>
        /// <param name="picture">Vehículo para añadir.</param>
        public static void AddInput(TransitPicture picture)
        {
            // InsertOrReplace: a picture whose primary key already exists overwrites the stored
            // row instead of failing.
            App.Database.Connection.InsertOrReplace(picture);
        }

        /// <summary>
        /// Actualizar una imagen de un vehículo.
        /// </summary>
        /// <param name="picture">Vehículo para actualizar.</param>
        public static void UpdateInput(TransitPicture picture)
        {
            // Only changes a stored row, matched by primary key. New pictures go through AddInput.
            App.Database.Connection.Update(picture);
        }

        /// <summary>
        /// Eliminar una imagen de un vehículos.
        /// </summary>
        /// <param name="picture">Vehículo a eliminar.</param>
        public static void Delete(TransitPicture picture)
        {
            // Removes the row with this picture's primary key.
            App.Database.Connection.Delete(picture);   
        }
    }
}
