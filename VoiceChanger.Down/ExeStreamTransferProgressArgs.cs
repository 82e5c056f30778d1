using System.Threading.Tasks;
