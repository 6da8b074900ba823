/*
 * Holds the state of license activation for binding, with two paths that both pass the code to
 * VersionFunctionController.AddRegisterKey. ActivateProduct calls it synchronously and sets the
 * flags and Result at once. StartValidating calls it on a BackgroundWorker, raising
 * ValidatingStarted before the call and ValidatingFinished after Succeeded is set. Every property
 * change goes through SetProperty, so bound views refresh.
 */
using System;
using DrateVan.PhonTunes.Common;
using System.ComponentModel;
using System.Web;

namespace DrateVan.PhonTunes.ViewModel
{
	public class ActivationViewModel : BindableBase
	{

		private string _LicenseCode;

		public string LicenseCode
		{
			get { return _LicenseCode; }
			set { SetProperty<string>(ref _LicenseCode, value, "LicenseCode"); }
		}

		private bool _canUpgrade;

		public bool CanUpgrade
		{
			get { return _canUpgrade; }
			set { SetProperty<bool>(ref _canUpgrade, value, "CanUpgrade"); }
		}

		private bool _upgradeFinished;

		public bool UpgradeFinished
		{
			get { return _upgradeFinished; }
			set { SetProperty<bool>(ref _upgradeFinished, value, "UpgradeFinished"); }
		}

		private bool _isLicenseInvalid;

		public bool IsLicenseInvalid
		{
			get { return _isLicenseInvalid; }
			set { SetProperty<bool>(ref _isLicenseInvalid, value, "IsLicenseInvalid"); }
		}

		private bool _succeeded;

		public bool Succeeded
		{
			get { return _succeeded; }
			set { SetProperty<bool>(ref _succeeded, value, "Succeeded"); }
		}

		private ValidateResult _result;

		public ValidateResult Result
		{
			get { return _result; }
			set { SetProperty<ValidateResult>(ref _result, value, "Result"); }
		}

		/// <summary>
		/// On success marks the upgrade finished and succeeded with Result Succeed; on failure
		/// flags the license invalid, disables upgrading and reports FormatInvalid.
		/// </summary>
		public void ActivateProduct()
		{
			bool succeeded = VersionFunctionController.AddRegisterKey(_LicenseCode);
			if (succeeded)
			{
				this.UpgradeFinished = true;
				this.Succeeded = true;
				this.Result = ValidateResult.Succeed;
			}
			else
			{
				this.IsLicenseInvalid = true;
				this.CanUpgrade = false;
				this.Result = ValidateResult.FormatInvalid;
			}
		}

		public event EventHandler ValidatingStarted;
		public event EventHandler ValidatingFinished;

		public bool Validating
		{
			get { return _validating; }
			set { SetProperty<bool>(ref _validating, value, "Validating"); }
		}

		/// <summary>
		/// Each call makes a new worker, so DoWork and completion handlers are wired to that worker
		/// only.
		/// </summary>
		public void StartValidating()
		{
			BackgroundWorker ValidateLicenseWorker = new BackgroundWorker();
			ValidateLicenseWorker.DoWork += new DoWorkEventHandler(ValidateLicenseCode);
			ValidateLicenseWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ValidateLicenseFinished);
			ValidateLicenseWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Receives the bool that ValidateLicenseCode put into e.Result; if the work threw instead,
		/// reading e.Result rethrows. Result is left as it was on this path.
		/// </summary>
		void ValidateLicenseFinished(object sender, RunWorkerCompletedEventArgs e)
		{
			this.Validating = false;
			this.UpgradeFinished = true;
			bool resp = (bool)e.Result;
			this.Succeeded = resp;
			if (ValidatingFinished != null)
				ValidatingFinished(this, new EventArgs());
		}


		/// <summary>
		/// Runs on the worker thread: raises ValidatingStarted, disables upgrading and sets
		/// Validating before the registration call, then hands its outcome to
		/// ValidateLicenseFinished through e.Result.
		/// </summary>
		private void ValidateLicenseCode(object sender, DoWorkEventArgs e)
		{
			if (ValidatingStarted != null)
				ValidatingStarted(this, new EventArgs());
			this.CanUpgrade = false;
			this.Validating = true;
			bool resp = VersionFunctionController.AddRegisterKey(this.LicenseCode);
			e.Result = resp;
		}

		private bool _validating;

		public void ValidateFormat()
		{
			uint ret=0xFFFE;
			if (ret != (uint)0)
			{
				IsLicenseInvalid = true;
				Result = ValidateResult.FormatInvalid;
				this.CanUpgrade = false;
			}
		}
	}
}
