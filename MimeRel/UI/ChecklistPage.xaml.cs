/*
 * Shows and submits one vehicle's checklist for a travel, with the logged-in user's name above it.
 * Choosing a vehicle in the picker runs SetPage. SetPage loads the checklist's points, then asks
 * whether that vehicle already has a checklist for the travel. If it does, the list becomes
 * read-only and can only be fixed. If it does not, the user can fill it in and send it. SetState
 * shows or hides the progress mask around every server call, and after a successful send the page
 * reloads itself through SetPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MimeRel.Data.Api;
using MimeRel.Data.Model;
using MimeRel.Localization;
using Xamarin.Forms;

namespace MimeRel.UI
{
    public partial class ChecklistPage : ContentPage
    {
        /// <summary>
        /// Cast of Application.Current, used to record the time of last use.
        /// </summary>
        App app;
        Travel viaje;
        List<BusTravel> coches;

        public ChecklistPage(Travel viaje, List<BusTravel> coches)
        {
            Title = AppResources.TitleCheckList;

            InitializeComponent();

            app = (App)Application.Current;
            app.SetLastUse(DateTime.Now);

            this.viaje = viaje;
            this.coches = coches;

            lblUser.Text = App.TimeUserLogged.Item.Nombre;

            if (this.viaje != null)
            {
                lblTravel.Text = this.viaje.Viaje;
            }

            // With a null or empty vehicle list, no handler is attached and no checklist is ever
            // loaded.
            if (this.coches != null && this.coches.Any())
            { 
                pickCoches.ItemsSource = this.coches;
                // The handler is attached before the first item is selected, so selecting it below
                // runs SetPage for the first vehicle.
                pickCoches.SelectedIndexChanged += async (s, e) =>
                {
                    await SetPage();
                };

                pickCoches.SelectedItem = this.coches[0];

                // A single vehicle leaves nothing to choose, so the picker is disabled and the
                // extra-vehicles image hidden.
                if (this.coches.Count.Equals(1))
                {
                    pickCoches.IsEnabled = false;
                    imgMasCoches.IsVisible = false;
                }
                else
                {
                    pickCoches.IsEnabled = true;
                    imgMasCoches.IsVisible = true;
                }
            }
        }

        public async Task SetPage()
        {
            // Busy first; every callback path below calls SetState(true) again.
            SetState(false);
            
            if (viaje != null && pickCoches.SelectedItem != null)
            {
                if (pickCoches.SelectedItem is BusTravel coche)
                {
                    await ApiHelper.Instance.GetCheklist(
                        async (List<CheckListPoint> r) =>
                        {
                            // Operators only view the points; other users may answer them.
                            if (App.IsOperator())
                                checkList.IsReadOnly = true;
                            else
                                checkList.IsReadOnly = false;

                            checkList.CanFix = false;

                            checkList.SetPoints(r);

                            // The vehicle's Dominio is sent with its hyphens removed, e.g.
                            // "AB-123-CD" becomes "AB123CD".
                            await ApiHelper.Instance.HasCheklistUnitTravel(
                            viaje.IdViaje,
                            coche.Dominio.Replace("-", string.Empty),
                            async (CheckList rChk) =>
                            {
                                // A checklist already exists for this vehicle, so its answers
                                // cannot be edited, only fixed point by point.
                                checkList.IsReadOnly = true;

                                if (App.IsOperator())
                                {
                                    checkList.CanFix = false;
                                }
                                else
                                {
                                    // Besides not being an operator, the user must be the employee
                                    // who filled in the checklist, matched by Legajo.
                                    if (rChk.IdEmpleado.Equals(App.TimeUserLogged.Item.Legajo))
                                    {
                                        checkList.CanFix = true;
                                    }
                                    else
                                    {
                                        checkList.CanFix = false;
                                    }
                                }

                                // The checklist control calls Fix for a point and gets its success
                                // back as the bool.
                                checkList.FuncFix = async (CheckListPoint p) => { return await Fix(p); };

                                // The user label shows the checklist's author; a vehicle with no
                                // checklist shows the logged-in user again.
                                lblUser.Text = rChk.Empleado;

                                if (rChk != null && rChk.Puntos != null && rChk.Puntos.Count > 0)
                                {
                                    checkList.SetValuePoints(rChk.Puntos);
                                }

                                // An existing checklist cannot be sent again.
                                btnSend.IsEnabled = false;
                                btnSend.IsVisible = false;

                                SetState(true);
                            },
                            () =>
                            {
                                // No checklist exists yet, so the user may fill one in.
                                lblUser.Text = App.TimeUserLogged.Item.Nombre;
                                btnSend.IsVisible = true;

                                if (!App.IsOperator())
                                {
                                    btnSend.IsEnabled = true;
                                }
                                else
                                {
                                    btnSend.IsEnabled = false;
                                }

                                SetState(true);
                            });

                            // Runs once HasCheklistUnitTravel has been awaited, whichever of its
                            // callbacks ran.
                            SetState(true);

                        }, async () =>
                        {
                            // Runs when no checklist points are returned for the vehicle.
                            await DisplayAlert(
                            AppResources.AppName,
                            AppResources.CheckListNotFound,
                            AppResources.Accept);

                            SetState(true);
                        });
                }
            }
        }

        async Task<bool> Fix(CheckListPoint point)
        {
            SetState(false);

            // Nothing is sent unless the user confirms the repair.
            bool okAccept = await DisplayAlert(AppResources.AppName, AppResources.AcceptRepair, AppResources.Si, AppResources.No);

            if (okAccept && viaje != null && pickCoches.SelectedItem != null)
            {
                if (pickCoches.SelectedItem is BusTravel coche)
                {
                    // The travel, vehicle and current employee are stamped on the point, and
                    // Solucionado = 1 marks it as repaired.
                    point.IdViaje = viaje.IdViaje;
                    point.IdCoche = coche.IdCoche;
                    point.IdEmpleado = App.TimeUserLogged.Item.Legajo;
                    point.Solucionado = 1;

                    CheckListPoint r = await ApiHelper.Instance.FixCheklistPoint(point);

                    // A null result from the server counts as a failed fix.
                    if (r != null)
                    {
                        SetState(true);
                        return true;
                    }
                    else
                    {
                        SetState(true);
                        await DisplayAlert(AppResources.AppName, AppResources.CheckListPointFixNOT, AppResources.Accept); 
                        return false;
                    }
                }
            }

            // Reached when the user declines or no vehicle is selected, and it shows the same
            // failure message.
            await DisplayAlert(AppResources.AppName, AppResources.CheckListPointFixNOT, AppResources.Accept);

            SetState(true);

            return false;
        }

        /// <summary>
        /// idle false shows the progress mask and disables sending. Operators always see the send
        /// button disabled, whatever the state.
        /// </summary>
        void SetState(bool idle)
        {
            progressMask.IsVisible = !idle;
            progress.IsVisible = !idle;

            if (App.IsOperator())
            {
                btnSend.IsEnabled = false;
                btnSend.IsVisible = true;
            }
            else
            {
                btnSend.IsEnabled = idle;
            }
        }

        async void btnSend_Clicked(object sender, EventArgs e)
        {
            SetState(false);

            // Row holds the answers taken from the checklist control.
            CheckList checkList = new CheckList()
            {
                IdViaje = viaje.IdViaje,
                IdCoche = ((BusTravel)pickCoches.SelectedItem).IdCoche,
                IdEmpleado = App.TimeUserLogged.Item.Legajo,                
                Row = this.checkList.GetPoints()
            };

            // Every point needs a Resultado; one unanswered point blocks the whole send.
            if (checkList.Row == null || checkList.Row.Any(p => p.Resultado == null))
            {
                await DisplayAlert(AppResources.AppName, AppResources.CheckListIncompleto, AppResources.Accept);
            }
            else
            {
                await ApiHelper.Instance.SetCheklist(
                    checkList,
                    async (CheckList rChk) =>
                    {
                        // Reloading finds the checklist just saved, so the page switches to its
                        // read-only, fix-only view.
                        await SetPage();

                        SetState(true);
                    },
                    async () =>
                    {
                        await DisplayAlert(AppResources.AppName, AppResources.CheckListNotFound, AppResources.Accept);

                        SetState(true);
                    });

            }

            // Runs after either branch, so the page never stays busy.
            SetState(true);
        }
        private void OpenPickerCoches(object sender, EventArgs e)
        {
            // Giving the picker focus opens its list of vehicles.
            pickCoches.Focus();
        }
    }
}
