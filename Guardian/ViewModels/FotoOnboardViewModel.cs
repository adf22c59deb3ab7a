/*
 * Supplies a fixed, ordered list of onboarding slides for a view to bind to through Fotos, each
 * pairing a localized title from AppResources with an image file name. The constructor builds the
 * whole list once: a title-only welcome slide first, then ten slides that each carry an ImagemUrl.
 */
using Guardian.PCL.Models;
using System.Collections.ObjectModel;
using Guardian.Resources;

namespace Guardian.ViewModels
{
    public class FotoOnboardViewModel
    {
        private int position = 0;
        public ObservableCollection<FotoOnboard> fotos { get; set; }
        /// <summary>
        /// Fotos reads and writes the public fotos property, so both names expose the same
        /// collection object.
        /// </summary>
        public ObservableCollection<FotoOnboard> Fotos
        {
            get { return fotos; }
            set { fotos = value; }
        }
        public FotoOnboardViewModel()
        {
              // The initializer order is the slide order, so reordering entries here changes the
              // sequence a bound carousel or list shows.
              Fotos = new ObservableCollection<FotoOnboard>()
              {

            new FotoOnboard()
            {
              
                // The opening slide sets no ImagemUrl and is the only entry with IsInvisible set
                // to true, so it has only a title.
                Title = AppResources.WelcomeOnboard,
                IsInvisible = true
                
            },
            new FotoOnboard()
            {
              
                Title=AppResources.TimeSleep,
                ImagemUrl="routine_sleep.png"

            },
            new FotoOnboard()
            {
               
                Title=AppResources.SchoolTime,
                ImagemUrl="routine_school.png"

            },
            new FotoOnboard()
            {
               
                Title=AppResources.HomeWork,
                ImagemUrl="routine_homework.png"

            },
            new FotoOnboard()
            {
                
                Title=AppResources.FunScreens,
                ImagemUrl="routine_divertscreens.png"

            },
            new FotoOnboard()
            {
                
                Title=AppResources.ActiveRoutine,
                ImagemUrl="active_routine.png"

            },
            new FotoOnboard()
            {
                
                Title=AppResources.EditRoutine,
                ImagemUrl="edit_routine.png"

            },
            new FotoOnboard()
            {
                
                Title=AppResources.HourRoutine,
                ImagemUrl="hours_routine.png"

            },
            new FotoOnboard()
            {
                
                Title=AppResources.DaysRoutine,
                ImagemUrl="days_routine.png"

            },
            new FotoOnboard()
            {
                
                Title=AppResources.DeleteRoutine,
                ImagemUrl="delete_routine.png"

            },
            new FotoOnboard()
            {
                
                Title=AppResources.CreateRoutine,
                ImagemUrl="create_routine.png"

            }
              };

            
        }
    }
}
