global using ValteVik.Contracts;
