using System;
using MimeRel.Data.Api;
using MimeRel.Data.Model;
using Xamarin.Forms;

namespace MimeRel.Data
{
    /// <summary>
    /// Brings the stored trip and the queued validations up to date with the server. Every method
    /// reports (success, foundData) on the UI thread: success is false when the server could not
    /// be reached, foundData tells whether anything came back.
    /// </summary>
    public class cProgress
    {
        /// <summary>
        /// Reads the current trip's steps, route sheet and catering again into the database. A trip
        /// the server no longer knows keeps its stored data and reports no data found.
        /// </summary>
        public void RefreshTravel(Action<bool, bool> completion)
        {
            var travelNumber = App.Database.TravelNumber;
            if (string.IsNullOrEmpty(travelNumber))
            {
                Finish(completion, true, false);
                return;
            }

            ApiHelper.Instance.GetTravel(travelNumber, steps =>
            {
                if (steps.Length == 0)
                {
                    Finish(completion, true, false);
                    return;
                }
                App.Database.SaveTravel(steps);

                ApiHelper.Instance.GetHojaDeRuta(items =>
                {
                    App.Database.SaveHojaRuta(items);

                    ApiHelper.Instance.GetCatering(catering =>
                    {
                        App.Database.SaveCatering(catering);
                        Finish(completion, true, true);
                    }, () => Finish(completion, false, true));
                }, () => Finish(completion, false, true));
            }, () => Finish(completion, false, false));
        }

        /// <summary>
        /// Sends the stored codes not yet processed, one at a time, saves each answer and tells the
        /// pending list with "QrCodeValidated". The first connection error stops the run with
        /// success false; foundData is true when at least one code got an answer.
        /// </summary>
        public void ValidateCodes(Action<bool, bool> completion)
        {
            ValidateNext(completion, false);
        }

        /// <summary>
        /// What the background job does: validate the queued codes, then refresh a regular trip if
        /// one is open.
        /// </summary>
        public void PerformSync(Action<bool, bool> completion)
        {
            ValidateCodes((success, foundCodes) =>
            {
                var travelNumber = App.Database.TravelNumber;
                // "OV" trips are not made of steps, so there is nothing to refresh for them here.
                if (!success || string.IsNullOrEmpty(travelNumber) || travelNumber.StartsWith("OV", StringComparison.Ordinal))
                {
                    completion(success, foundCodes);
                    return;
                }
                RefreshTravel((refreshed, foundTravel) => completion(refreshed, foundCodes || foundTravel));
            });
        }

        void ValidateNext(Action<bool, bool> completion, bool foundData)
        {
            QrCode code = App.Database.GetQrCodeToValidate();
            if (code == null)
            {
                Finish(completion, true, foundData);
                return;
            }

            if (code.HasNroBoleto)
            {
                ApiHelper.Instance.ValidateQR(code,
                    result => Validated(code, result, completion, foundData),
                    () => Finish(completion, false, foundData));
            }
            else
            {
                DNICode dni = App.Database.GetDNICode(code.DNI);
                if (dni == null)
                {
                    // As in the pending list, a DNI entry whose scan is gone cannot be sent and is
                    // dropped.
                    App.Database.DeleteQrCode(code.ID);
                    ValidateNext(completion, foundData);
                    return;
                }
                ApiHelper.Instance.ValidateDNI(dni,
                    result => Validated(code, result, completion, foundData),
                    () => Finish(completion, false, foundData));
            }
        }

        void Validated(QrCode code, QrCodeValidationTO result, Action<bool, bool> completion, bool foundData)
        {
            // A reply without a body cannot be taken as an answer; the code stays queued.
            if (result == null)
            {
                Finish(completion, false, foundData);
                return;
            }
            code.WasProcessed = true;
            code.IsValid = result.status;
            code.InvalidReason = result.message;
            code.ValidadoPreviamente = result.validadoPreviamente;
            App.Database.SaveItem(code);
            MessagingCenter.Send<QrCode>(code, "QrCodeValidated");
            ValidateNext(completion, true);
        }

        static void Finish(Action<bool, bool> completion, bool success, bool foundData)
        {
            Device.BeginInvokeOnMainThread(() => completion(success, foundData));
        }
    }
}
